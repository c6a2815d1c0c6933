/*
 * Stand-in for ml4.dll (MATLAB's mldivide), built to libml4.so for the dllmap in
 * ML_DSP.dll.config. It does the real math: fv = x \ y.
 */
#include "lstsq.h"

/* x is sizeY by ncolx, column-major as MATLAB stores it (sizeX = sizeY * ncolx); y has sizeY
 * values; fv gets the ncolx least-squares solution. */
void mLdivide(double *x, double *y, int sizeX, int sizeY, int ncolx, double *fv)
{
	(void)sizeX;
	lstsq(x, y, sizeY, ncolx, fv);
}
