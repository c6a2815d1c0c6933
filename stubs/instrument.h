/* Shared by the instrument stand-ins in stubs/: waveform files, the board registers with their
 * two exports, and the DFT. Each stand-in that includes it keeps a register file of its own. */
#include <complex.h>
#include <math.h>
#include <stdbool.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* A waveform file is text, one "time value" pair per line. Returns the count of pairs, or -1 when
 * the file cannot be opened; *t and *v are allocated here. */
static int read_wave(const char *path, double **t, double **v)
{
	FILE *f = fopen(path, "r");
	if (!f)
		return -1;
	int n = 0, cap = 256;
	double a, b;
	*t = malloc(sizeof(double) * cap);
	*v = malloc(sizeof(double) * cap);
	while (fscanf(f, "%lf %lf", &a, &b) == 2) {
		if (n == cap) {
			cap *= 2;
			*t = realloc(*t, sizeof(double) * cap);
			*v = realloc(*v, sizeof(double) * cap);
		}
		(*t)[n] = a;
		(*v)[n++] = b;
	}
	fclose(f);
	return n;
}

/* Board registers, one value per (instance, index, register); 0 until written. */
static struct { unsigned short instance, index, reg, data; } *registers;
static int register_count;

static unsigned short *register_slot(unsigned short instance, unsigned short index, unsigned short reg)
{
	for (int i = 0; i < register_count; i++)
		if (registers[i].instance == instance && registers[i].index == index && registers[i].reg == reg)
			return &registers[i].data;
	registers = realloc(registers, sizeof(*registers) * (register_count + 1));
	registers[register_count].instance = instance;
	registers[register_count].index = index;
	registers[register_count].reg = reg;
	registers[register_count].data = 0;
	return &registers[register_count++].data;
}

/* Whether the instance is connected; each stand-in that includes this file defines it. */
static bool connected(unsigned short instance);

/* Read_Write 1 stores *Data, 0 gives the register back. */
bool APIAccessBoardRegister(unsigned short Instance, unsigned short Read_Write, unsigned short Index, unsigned short Reg, unsigned short *Data)
{
	if (!connected(Instance))
		return false;
	unsigned short *slot = register_slot(Instance, Index, Reg);
	if (Read_Write == 1)
		*slot = *Data;
	else
		*Data = *slot;
	return true;
}

/* SN is register 13 (Serial_Number) at indexes 0 to 3 as 16-bit words, index 0 lowest. */
int APIReadSerialNumber(unsigned char instance, unsigned long long *SN)
{
	if (!connected(instance))
		return -1;
	*SN = 0;
	for (int i = 0; i < 4; i++)
		*SN |= (unsigned long long)*register_slot(instance, i, 13) << (16 * i);
	return 0;
}

/* Term k of the DFT of the n values v. */
static double complex dft(const double *v, int n, int k)
{
	double complex s = 0;
	for (int i = 0; i < n; i++)
		s += v[i] * cexp(-2 * M_PI * I * ((double)k * i / n));
	return s;
}
