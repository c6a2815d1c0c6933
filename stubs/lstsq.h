/* Shared by the stand-ins in stubs/: least-squares solution of A z = b by Householder QR. */
#include <math.h>
#include <stdlib.h>
#include <string.h>

/* A is m by n (m >= n), stored column-major; z gets the n values that minimise |A z - b|. */
static void lstsq(const double *A, const double *b, int m, int n, double *z)
{
	double *a = malloc(sizeof(double) * m * n), *r = malloc(sizeof(double) * m), *d = malloc(sizeof(double) * n);
	memcpy(a, A, sizeof(double) * m * n);
	memcpy(r, b, sizeof(double) * m);
	for (int k = 0; k < n; k++) {
		double *v = a + (size_t)k * m, norm = 0, vv = 0;
		for (int i = k; i < m; i++)
			norm += v[i] * v[i];
		norm = sqrt(norm);
		d[k] = v[k] > 0 ? -norm : norm;
		v[k] -= d[k];
		for (int i = k; i < m; i++)
			vv += v[i] * v[i];
		if (vv == 0)
			continue;
		for (int j = k + 1; j <= n; j++) {
			double *c = j < n ? a + (size_t)j * m : r, s = 0;
			for (int i = k; i < m; i++)
				s += v[i] * c[i];
			for (int i = k; i < m; i++)
				c[i] -= 2 * s / vv * v[i];
		}
	}
	for (int k = n - 1; k >= 0; k--) {
		double s = r[k];
		for (int j = k + 1; j < n; j++)
			s -= a[(size_t)j * m + k] * z[j];
		z[k] = s / d[k];
	}
	free(a);
	free(r);
	free(d);
}
