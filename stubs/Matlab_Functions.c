/*
 * Stand-in for Matlab_Functions.dll, built to libMatlab_Functions.so for the dllmap in
 * ML_DSP.dll.config. Each export does the real math of the MATLAB function it is named after.
 */
#include "lstsq.h"

/* Index k of the interval [x[k], x[k+1]] that holds v; x increasing, n >= 2. */
static int interval(const double *x, int n, double v)
{
	int lo = 0, hi = n - 2;
	while (lo < hi) {
		int mid = (lo + hi + 1) / 2;
		if (x[mid] <= v)
			lo = mid;
		else
			hi = mid - 1;
	}
	return lo;
}

static void linear(const double *x, const double *y, const double *xi, double *yi, int n, int m, int extrap)
{
	for (int j = 0; j < m; j++) {
		if (!extrap && !(xi[j] >= x[0] && xi[j] <= x[n - 1])) {
			yi[j] = NAN;
			continue;
		}
		int k = interval(x, n, xi[j]);
		yi[j] = y[k] + (y[k + 1] - y[k]) * (xi[j] - x[k]) / (x[k + 1] - x[k]);
	}
}

/* interp1q: linear, NaN outside [x[0], x[n-1]]. */
void interp1q_Linear(double *x, double *y, double *xi, double *yi, int n, int m)
{
	linear(x, y, xi, yi, n, m, 0);
}

/* interp1(x, y, xi, 'linear', 'extrap'). */
void interp_Linear_Extrap(double *x, double *y, double *xi, double *yi, int n, int m)
{
	linear(x, y, xi, yi, n, m, 1);
}

static double sign(double v)
{
	return (v > 0) - (v < 0);
}

/* pchip end slope from the two nearest intervals (h0, del0 at the end, h1, del1 next to it). */
static double end_slope(double h0, double h1, double del0, double del1)
{
	double d = ((2 * h0 + h1) * del0 - h0 * del1) / (h0 + h1);
	if (sign(d) != sign(del0))
		return 0;
	if (sign(del0) != sign(del1) && fabs(d) > fabs(3 * del0))
		return 3 * del0;
	return d;
}

/* interp1(x, y, xi, 'pchip'): shape-preserving piecewise cubic Hermite, NaN outside. */
void interp1_Cubic(double *x, double *y, double *xi, double *yi, int n, int m)
{
	double *h = malloc(sizeof(double) * n), *del = malloc(sizeof(double) * n), *d = malloc(sizeof(double) * n);
	for (int k = 0; k < n - 1; k++) {
		h[k] = x[k + 1] - x[k];
		del[k] = (y[k + 1] - y[k]) / h[k];
	}
	if (n == 2) {
		d[0] = d[1] = del[0];
	} else {
		for (int k = 1; k < n - 1; k++) {
			double w1 = 2 * h[k] + h[k - 1], w2 = h[k] + 2 * h[k - 1];
			d[k] = sign(del[k - 1]) * sign(del[k]) > 0 ? (w1 + w2) / (w1 / del[k - 1] + w2 / del[k]) : 0;
		}
		d[0] = end_slope(h[0], h[1], del[0], del[1]);
		d[n - 1] = end_slope(h[n - 2], h[n - 3], del[n - 2], del[n - 3]);
	}
	for (int j = 0; j < m; j++) {
		if (!(xi[j] >= x[0] && xi[j] <= x[n - 1])) {
			yi[j] = NAN;
			continue;
		}
		int k = interval(x, n, xi[j]);
		double t = (xi[j] - x[k]) / h[k], t2 = t * t, t3 = t2 * t;
		yi[j] = (2 * t3 - 3 * t2 + 1) * y[k] + (t3 - 2 * t2 + t) * h[k] * d[k]
			+ (3 * t2 - 2 * t3) * y[k + 1] + (t3 - t2) * h[k] * d[k + 1];
	}
	free(h);
	free(del);
	free(d);
}

/* Euclidean norm. */
double norm(double *v, int n)
{
	double s = 0;
	for (int i = 0; i < n; i++)
		s += v[i] * v[i];
	return sqrt(s);
}

static int compare(const void *a, const void *b)
{
	double u = *(const double *)a, v = *(const double *)b;
	return (u > v) - (u < v);
}

double median(double *x, int n)
{
	if (n <= 0)
		return NAN;
	double *s = malloc(sizeof(double) * n);
	memcpy(s, x, sizeof(double) * n);
	qsort(s, n, sizeof(double), compare);
	double r = n % 2 ? s[n / 2] : (s[n / 2 - 1] + s[n / 2]) / 2;
	free(s);
	return r;
}

/* Standard deviation normalised by n - 1 (0 for a single value). */
double Eval_std(double *x, int n)
{
	if (n <= 1)
		return n == 1 ? 0 : NAN;
	double mean = 0, s = 0;
	for (int i = 0; i < n; i++)
		mean += x[i] / n;
	for (int i = 0; i < n; i++)
		s += (x[i] - mean) * (x[i] - mean);
	return sqrt(s / (n - 1));
}

/* filter(b, a, x): direct form, normalised by a[0]. */
void Filter(double *b, double *a, double *x, double *y, int nb, int na, int nx)
{
	for (int i = 0; i < nx; i++) {
		double s = 0;
		for (int k = 0; k < nb && k <= i; k++)
			s += b[k] * x[i - k];
		for (int k = 1; k < na && k <= i; k++)
			s -= a[k] * y[i - k];
		y[i] = s / a[0];
	}
}

/* Full convolution, n + m - 1 values. */
void conv(double *x, double *y, double *out, int n, int m)
{
	for (int k = 0; k < n + m - 1; k++) {
		out[k] = 0;
		for (int i = 0; i < n; i++)
			if (k - i >= 0 && k - i < m)
				out[k] += x[i] * y[k - i];
	}
}

void Kron(double *p, double *x, double *out, int n, int m)
{
	for (int i = 0; i < n; i++)
		for (int j = 0; j < m; j++)
			out[i * m + j] = p[i] * x[j];
}

/* polyfit(p, x, degree): p the sample positions, x the values; degree + 1 least-squares
 * coefficients, highest power first. */
void Polyfit(double *p, double *x, int degree, double *out, int n, int m)
{
	int rows = n < m ? n : m, cols = degree + 1;
	double *v = malloc(sizeof(double) * rows * cols);
	for (int j = 0; j < cols; j++)
		for (int i = 0; i < rows; i++)
			v[j * rows + i] = pow(p[i], degree - j);
	lstsq(v, x, rows, cols, out);
	free(v);
}

/* mod(x, y) element-wise: the sign of y, and mod(x, 0) = x. */
void mod(double *x, double y, double *out, int n)
{
	for (int i = 0; i < n; i++)
		out[i] = y == 0 ? x[i] : x[i] - floor(x[i] / y) * y;
}

void flipud(double *x, double *out, int n)
{
	for (int i = 0; i < n; i++)
		out[i] = x[n - 1 - i];
}

/* unwrap with tolerance pi: each jump of pi or more between neighbours is brought back into
 * (-pi, pi] by adding multiples of 2 pi to every later value. */
void unwrap(double *x, double *out, int n)
{
	double correction = 0;
	for (int i = 0; i < n; i++) {
		if (i > 0) {
			double d = x[i] - x[i - 1];
			if (fabs(d) >= M_PI) {
				double ds = d + M_PI - floor((d + M_PI) / (2 * M_PI)) * 2 * M_PI - M_PI;
				if (ds == -M_PI && d > 0)
					ds = M_PI;
				correction += ds - d;
			}
		}
		out[i] = x[i] + correction;
	}
}

/* Inverse complementary error function: 0 gives +Inf, 2 gives -Inf, outside [0, 2] NaN. Found
 * by bisection on erfc, with erfcinv(y) = -erfcinv(2 - y) above 1. */
static double erfcinv_one(double y)
{
	if (!(y >= 0 && y <= 2))
		return NAN;
	if (y == 0)
		return INFINITY;
	if (y == 2)
		return -INFINITY;
	if (y > 1)
		return -erfcinv_one(2 - y);
	double lo = 0, hi = 27;
	for (int i = 0; i < 200; i++) {
		double mid = (lo + hi) / 2;
		if (mid == lo || mid == hi)
			break;
		if (erfc(mid) > y)
			lo = mid;
		else
			hi = mid;
	}
	return (lo + hi) / 2;
}

void erfcinv(double *x, double *out, int n)
{
	for (int i = 0; i < n; i++)
		out[i] = erfcinv_one(x[i]);
}

/* The distribution, on a grid of BinSize, of the sum of x[k] * a[k], each a[k] equally likely to
 * be any of L levels spread evenly over [-1, 1]: each sample's L-point distribution is rounded to
 * the grid and convolved in turn. outx and outy are allocated here and handed back. */
void get_pdf_from_sampled_signal(double *x, double L, double BinSize, double **outx, double **outy,
	double *min, double *bin, int n, int *size)
{
	int levels = (int)L, lo = 0, count = 1;
	double *pdf = malloc(sizeof(double));
	pdf[0] = 1;
	for (int k = 0; k < n; k++) {
		int reach = (int)round(fabs(x[k]) / BinSize), width = 2 * reach + 1;
		double *next = calloc(count + width - 1, sizeof(double));
		for (int j = 0; j < levels; j++) {
			double a = levels > 1 ? -1 + 2.0 * j / (levels - 1) : 0;
			int shift = (int)round(x[k] * a / BinSize) + reach;
			for (int i = 0; i < count; i++)
				next[i + shift] += pdf[i] / levels;
		}
		free(pdf);
		pdf = next;
		lo -= reach;
		count += width - 1;
	}
	*outx = malloc(sizeof(double) * count);
	for (int i = 0; i < count; i++)
		(*outx)[i] = (lo + i) * BinSize;
	*outy = pdf;
	*min = lo;
	*bin = BinSize;
	*size = count;
}

/* No public definition of this function exists: this stand-in is written from its name and
 * parameters. x is the time axis and y the crosstalk step response. The pulse response is
 * p[i] = y[i] - y[i - samples_per_ui] (y before the start taken as y[0]); the result is
 * sigma_X * sqrt(sum of p[phase + k * samples_per_ui]^2) at the sampling phase where that sum is
 * largest. */
double Get_xtlk_noise_step(double *x, double *y, int n, int m, int samples_per_ui, double sigma_X)
{
	(void)x;
	(void)n;
	double best = 0;
	for (int phase = 0; phase < samples_per_ui && phase < m; phase++) {
		double s = 0;
		for (int i = phase; i < m; i += samples_per_ui) {
			double p = y[i] - y[i >= samples_per_ui ? i - samples_per_ui : 0];
			s += p * p;
		}
		if (s > best)
			best = s;
	}
	return sigma_X * sqrt(best);
}
