/*
 * Stand-in for TORVAVIK-API.dll, the sampling oscilloscope's native API, built to
 * libTORVAVIK-API.so for the dllmap in TORVAVIK.dll.config. There is no scope here: it keeps
 * state per instance byte and does plain work from its inputs. Captures read the simulation
 * files given at connect (text, one "time value" pair per line); without them a capture fails.
 */
#include "instrument.h"

#define MEASUREMENTS 111 /* one result per E_MEAS member, in E_MEAS order */
enum { TOP = 0, BASE = 1, MIN = 2, MAX = 3, PEAK_TO_PEAK = 10, EYE_AMPLITUDE = 11 };

static struct dso {
	bool connected;
	char **files;
	int file_count;
	double ui, mask_x[6], mask_y[6];
	int skew;
	double *t, *v;
	int n, captures;
	double latest[MEASUREMENTS], sum[MEASUREMENTS], sum_sq[MEASUREMENTS], min[MEASUREMENTS], max[MEASUREMENTS];
} dsos[256];

static bool connected(unsigned short instance)
{
	return instance < 256 && dsos[instance].connected;
}

#define CONNECTED_OR(fail) struct dso *d = &dsos[instance]; if (!d->connected) return fail

static void forget(struct dso *d)
{
	for (int i = 0; i < d->file_count; i++)
		free(d->files[i]);
	free(d->files);
	free(d->t);
	free(d->v);
	memset(d, 0, sizeof(*d));
}

bool APIConnectToDSO(unsigned char instance, const char *dsoIP, int isOpticalDevice, int opticalWavelength, const char **simulationFiles, int numSimFiles)
{
	struct dso *d = &dsos[instance];
	forget(d);
	if (!dsoIP || !*dsoIP)
		return false;
	d->connected = true;
	d->ui = 1;
	d->file_count = numSimFiles;
	d->files = malloc(sizeof(char *) * (numSimFiles + 1));
	for (int i = 0; i < numSimFiles; i++)
		d->files[i] = strdup(simulationFiles[i]);
	return true;
}

bool APIDisconnectFromDSO(unsigned char instance)
{
	CONNECTED_OR(false);
	forget(d);
	return true;
}

bool APIConfigureApplication(unsigned char instance, const char *saveConfig, const char *saveData, int saveStatistics, int saveDataFlag, int statisticsPrint, int eyePrint, double exportDcaFormat)
{
	CONNECTED_OR(false);
	return true;
}

bool APIConfigureDSO(unsigned char instance, double lineRateInput, int packetCountInput, int patternLengthInput,
	int wanderOn, int ptbResampling, int clockMode, double clockInput, double nrzWindowStartInput, double nrzWindowsEndInput,
	int configureDSO, int samplingFrequencyIndexInput, double attenuatorCompensationDB, double totalJitterTargetBER,
	double deviceIntrinsicJitterFemtoSec, double dJCorrection, double rJrmsCorrection, int isFilterPjAtSource,
	int percentUIforLevel, double *samplingFreq, int signalCoding, int rtBERpercent, int ptbSamplesPerBit,
	int isHighRangeAopReading, int cdrChannelIdx, double stdDeviceTotalNoiseCalibration, int isOpticalAutomaticSwitch,
	double opticalThresholdSwitch, int applyBesselThomson, double BTcutoff)
{
	CONNECTED_OR(false);
	d->ui = 1 / lineRateInput;
	*samplingFreq = lineRateInput * ptbSamplesPerBit;
	return true;
}

bool APIConfigureEyeMeasurements(unsigned char instance, int doTopMeasurements, int doBaseMeasurements, int doMin, int doMax,
	int doRiseTime, int doFallTime, int doPeakToPeak, int doEyeAmplitude, int doEyeHeight, int doEyeWidth,
	int doCrossingPercentage, int doJitter, int doSNR, int doVEC, int doTDEC)
{
	CONNECTED_OR(false);
	return true;
}

bool APIConfigurePatternMeasurements(unsigned char instance, int doRJ, int doDJ, int doRiseTimePattern, int doFallTimePattern,
	int doPreEmphasisHeight, int doPreEmphasisWidth, int doDeEmphasisHeight, int doDeEmphasisWidth, int doNoise,
	const char *RestrictRiseTime, const char *RestrictFallTime, int doVMA, double selectedVmaStart, int dodebugber,
	int CheckPRBSValidity, int doTotalHarmonicDistortion, int doPhaeShiftDelay)
{
	CONNECTED_OR(false);
	return true;
}

bool APIConfigurePam4Measurements(unsigned char instance, int doVerticalEyeHeights, int doHorizontalEyeWidths,
	int doVerticalEyeClosure, int doVerticalEyeHeights_By_BER, int doHorizontalEyeWidths_By_BER)
{
	CONNECTED_OR(false);
	return true;
}

bool APIConfigureMaskMeasurements(unsigned char instance, int doMaxMargin, double targetFailingPointsHitRatio, int maskMarginPercentage,
	double x1, double x2, double x3, double x4, double x5, double x6, int maskYAsPercentage,
	double y0, double y1, double y2, double y3, double y4, double y5, double y6, int EnableY3Y4)
{
	CONNECTED_OR(false);
	double xs[6] = { x1, x2, x3, x4, x5, x6 }, ys[6] = { y1, y2, y3, y4, y5, y6 };
	memcpy(d->mask_x, xs, sizeof(xs));
	memcpy(d->mask_y, ys, sizeof(ys));
	return true;
}

bool APIConfigureFilters(unsigned char instance, int ptbResolution, const char *filtersFile)
{
	CONNECTED_OR(false);
	return true;
}

bool APIConfigureS21(unsigned char instance, const char *s21ConfigFile, int saveS2p, int doLossAtNyquist, int doS21Mask, const char *s21MaskFile, int doThreeDbPointHz)
{
	CONNECTED_OR(false);
	return true;
}

bool APIClearFilters(unsigned char instance)
{
	CONNECTED_OR(false);
	return true;
}

bool APIEnableCmaDeembedding(unsigned char instance, int deembedConnector, int deembedHost)
{
	CONNECTED_OR(false);
	return true;
}

bool APIDeSkewQAMChannels(unsigned char instance, int additionalSkew)
{
	CONNECTED_OR(false);
	d->skew = additionalSkew;
	return true;
}

/* Simulation file ch, or the only one when a single file was given; NULL when there is none. */
static const char *file_for(struct dso *d, int ch)
{
	if (d->file_count == 1)
		return d->files[0];
	return ch >= 0 && ch < d->file_count ? d->files[ch] : NULL;
}

/* The midpoint (max + min) / 2 of the latest capture, and the means of the samples above and
 * below it. */
static double levels(struct dso *d, double *top, double *base)
{
	double mid = (d->latest[MAX] + d->latest[MIN]) / 2, up = 0, down = 0;
	int ups = 0, downs = 0;
	for (int i = 0; i < d->n; i++) {
		if (d->v[i] > mid) {
			up += d->v[i];
			ups++;
		} else if (d->v[i] < mid) {
			down += d->v[i];
			downs++;
		}
	}
	*top = ups ? up / ups : mid;
	*base = downs ? down / downs : mid;
	return mid;
}

bool APICaptureAndMeasure(unsigned char instance, int chIndex, int acquisitionCountInput, int accumulateNumPoints)
{
	CONNECTED_OR(false);
	const char *path = file_for(d, chIndex);
	double *t = NULL, *v = NULL;
	int n = path ? read_wave(path, &t, &v) : -1;
	if (n <= 0) {
		free(t);
		free(v);
		return false;
	}
	free(d->t);
	free(d->v);
	d->t = t;
	d->v = v;
	d->n = n;

	double *r = d->latest;
	memset(r, 0, sizeof(d->latest));
	r[MIN] = r[MAX] = v[0];
	for (int i = 1; i < n; i++) {
		r[MIN] = fmin(r[MIN], v[i]);
		r[MAX] = fmax(r[MAX], v[i]);
	}
	levels(d, &r[TOP], &r[BASE]);
	r[PEAK_TO_PEAK] = r[MAX] - r[MIN];
	r[EYE_AMPLITUDE] = r[TOP] - r[BASE];

	for (int i = 0; i < MEASUREMENTS; i++) {
		d->sum[i] += r[i];
		d->sum_sq[i] += r[i] * r[i];
		d->min[i] = d->captures ? fmin(d->min[i], r[i]) : r[i];
		d->max[i] = d->captures ? fmax(d->max[i], r[i]) : r[i];
	}
	d->captures++;
	return true;
}

/* which: 0 average, 1 latest, 2 min, 3 max, 4 standard deviation over the captures since connect. */
static bool results(unsigned char instance, double *out, int which)
{
	CONNECTED_OR(false);
	if (!d->captures)
		return false;
	for (int i = 0; i < MEASUREMENTS; i++) {
		double mean = d->sum[i] / d->captures;
		double values[] = { mean, d->latest[i], d->min[i], d->max[i], sqrt(fmax(0, d->sum_sq[i] / d->captures - mean * mean)) };
		out[i] = values[which];
	}
	return true;
}

bool APIGetResults(unsigned char instance, double *r) { return results(instance, r, 0); }
bool APIGetResultsLatest(unsigned char instance, double *r) { return results(instance, r, 1); }
bool APIGetResultsMin(unsigned char instance, double *r) { return results(instance, r, 2); }
bool APIGetResultsMax(unsigned char instance, double *r) { return results(instance, r, 3); }
bool APIGetResultsStd(unsigned char instance, double *r) { return results(instance, r, 4); }

/* Time folded into one unit interval, in UI. */
static double eye_x(struct dso *d, double t)
{
	return (t - floor(t / d->ui) * d->ui) / d->ui;
}

int APIReadPatternData(unsigned char instance, double *x, double *y, int size)
{
	CONNECTED_OR(-1);
	int n = d->n < size ? d->n : size;
	for (int i = 0; i < n; i++) {
		x[i] = d->t[i];
		y[i] = d->v[i];
	}
	return n;
}

int APIReadEyeData(unsigned char instance, double *x, double *y, int size)
{
	CONNECTED_OR(-1);
	int n = d->n < size ? d->n : size;
	for (int i = 0; i < n; i++) {
		x[i] = eye_x(d, d->t[i]);
		y[i] = d->v[i];
	}
	return n;
}

/* The times, and the values of simulation files 0 to 3, each shifted by the de-skew in samples
 * (0 where the shifted sample lies outside the file). */
int APIReadQAMData(unsigned char instance, double *x, double *y0, double *y1, double *y2, double *y3, int size)
{
	CONNECTED_OR(-1);
	double *ys[4] = { y0, y1, y2, y3 };
	int count = 0;
	for (int j = 0; j < 4; j++) {
		double *t = NULL, *v = NULL;
		int n = j < d->file_count ? read_wave(d->files[j], &t, &v) : -1;
		if (j == 0)
			count = n < 0 ? 0 : n < size ? n : size;
		for (int i = 0; i < count; i++) {
			if (j == 0)
				x[i] = t[i];
			ys[j][i] = i + d->skew >= 0 && i + d->skew < n ? v[i + d->skew] : 0;
		}
		free(t);
		free(v);
	}
	return count;
}

/* DFT of the captured values: frequency k / (N dt), magnitude in dB, phase in radians. */
int APIReadS21Data(unsigned char instance, double *frequencies, double *magnitudes, double *phases, int size)
{
	CONNECTED_OR(-1);
	if (d->n < 2)
		return 0;
	double dt = d->t[1] - d->t[0];
	int k = 0;
	for (; k < d->n / 2 && k < size; k++) {
		double complex s = dft(d->v, d->n, k);
		frequencies[k] = k / (d->n * dt);
		magnitudes[k] = 20 * log10(cabs(s));
		phases[k] = carg(s);
	}
	return k;
}

/* Eye samples inside the mask polygon (x1, y1) ... (x6, y6), by the even-odd rule. */
int APIReadMaskFailingPoints(unsigned char instance, double *x, double *y, int size)
{
	CONNECTED_OR(-1);
	int count = 0;
	for (int i = 0; i < d->n && count < size; i++) {
		double px = eye_x(d, d->t[i]), py = d->v[i];
		bool inside = false;
		for (int a = 0, b = 5; a < 6; b = a++)
			if ((d->mask_y[a] > py) != (d->mask_y[b] > py)
				&& px < d->mask_x[b] + (py - d->mask_y[b]) * (d->mask_x[a] - d->mask_x[b]) / (d->mask_y[a] - d->mask_y[b]))
				inside = !inside;
		if (inside) {
			x[count] = px;
			y[count++] = py;
		}
	}
	return count;
}

/* The smallest and largest eye x of the samples above the midpoint mid. */
static void eye_width(struct dso *d, double mid, double *start, double *end)
{
	*start = INFINITY;
	*end = -INFINITY;
	for (int i = 0; i < d->n; i++)
		if (d->v[i] > mid) {
			*start = fmin(*start, eye_x(d, d->t[i]));
			*end = fmax(*end, eye_x(d, d->t[i]));
		}
}

int APIGetScopeMeasurementsProperties(unsigned char instance, double *xPreEmphasisPositiveStart, double *xPreEmphasisPositiveEnd,
	double *startPositivePreEmphasis, int *xPreEmphasisSize, double *xPostEmphasisPositiveStart, double *xPostEmphasisPositiveEnd,
	double *startNegativePreEmphasis, int *xPostEmphasisSize, double *topFirstX, double *topLastX, double *baseFirstX,
	double *baseLastX, double *xRiseFallAtHighPercentage, double *xRiseFallAtLowPercentage, int *RiseFallSize,
	double *crossingYLow, double *crossingYMid, double *crossingYUpp, double *EyeWidthStartX, double *EyeWidthEndX)
{
	CONNECTED_OR(-1);
	if (!d->n)
		return -1;
	double top, base, mid = levels(d, &top, &base);
	*topFirstX = *topLastX = *baseFirstX = *baseLastX = NAN;
	for (int i = 0; i < d->n; i++) {
		double *first = d->v[i] > mid ? topFirstX : d->v[i] < mid ? baseFirstX : NULL;
		if (!first)
			continue;
		if (isnan(*first))
			*first = d->t[i];
		*(first == topFirstX ? topLastX : baseLastX) = d->t[i];
	}
	eye_width(d, mid, EyeWidthStartX, EyeWidthEndX);
	*crossingYLow = base;
	*crossingYMid = (top + base) / 2;
	*crossingYUpp = top;
	*xPreEmphasisSize = *xPostEmphasisSize = *RiseFallSize = 0;
	*startPositivePreEmphasis = *startNegativePreEmphasis = 0;
	return 0;
}

double APIGetEyeCenterXInUI_Unaligned(unsigned char instance)
{
	CONNECTED_OR(NAN);
	if (!d->n)
		return NAN;
	double top, base, start, end;
	eye_width(d, levels(d, &top, &base), &start, &end);
	return (start + end) / 2;
}

/* Calibration stores keyed by (IP, channel, optical, wavelength); scope entries use two values,
 * optical ones all six. */
static struct calibration {
	bool optical_store;
	char ip[64];
	int ch, optical, wavelength;
	double values[6];
} *calibrations;
static int calibration_count;

static struct calibration *calibration(bool optical_store, const char *ip, int ch, int optical, int wavelength, bool add)
{
	for (int i = 0; i < calibration_count; i++) {
		struct calibration *c = &calibrations[i];
		if (c->optical_store == optical_store && !strcmp(c->ip, ip) && c->ch == ch && c->optical == optical && c->wavelength == wavelength)
			return c;
	}
	if (!add)
		return NULL;
	calibrations = realloc(calibrations, sizeof(*calibrations) * (calibration_count + 1));
	struct calibration *c = &calibrations[calibration_count++];
	memset(c, 0, sizeof(*c));
	c->optical_store = optical_store;
	snprintf(c->ip, sizeof(c->ip), "%s", ip);
	c->ch = ch;
	c->optical = optical;
	c->wavelength = wavelength;
	return c;
}

bool APIWriteScopeCalibration(unsigned char instance, const char *IP, int chIndex, int isOptical, int opticalWaveLength, double A, double B)
{
	CONNECTED_OR(false);
	struct calibration *c = calibration(false, IP, chIndex, isOptical, opticalWaveLength, true);
	c->values[0] = A;
	c->values[1] = B;
	return true;
}

bool APIReadScopeCalibration(unsigned char instance, const char *IP, int chIndex, int isOptical, int opticalWaveLength, double *A, double *B)
{
	CONNECTED_OR(false);
	struct calibration *c = calibration(false, IP, chIndex, isOptical, opticalWaveLength, false);
	if (!c)
		return false;
	*A = c->values[0];
	*B = c->values[1];
	return true;
}

bool APIWriteOpticalCalibration(unsigned char instance, const char *IP, int chIndex, int isOptical, int opticalWaveLength,
	double A, double B, double aopHigh_A, double aopHigh_B, double aopLow_A, double aopLow_B)
{
	CONNECTED_OR(false);
	double values[6] = { A, B, aopHigh_A, aopHigh_B, aopLow_A, aopLow_B };
	memcpy(calibration(true, IP, chIndex, isOptical, opticalWaveLength, true)->values, values, sizeof(values));
	return true;
}

bool APIReadOpticalCalibration(unsigned char instance, const char *IP, int chIndex, int isOptical, int opticalWaveLength,
	double *A, double *B, double *aopHigh_A, double *aopHigh_B, double *aopLow_A, double *aopLow_B)
{
	CONNECTED_OR(false);
	struct calibration *c = calibration(true, IP, chIndex, isOptical, opticalWaveLength, false);
	if (!c)
		return false;
	double *out[6] = { A, B, aopHigh_A, aopHigh_B, aopLow_A, aopLow_B };
	for (int i = 0; i < 6; i++)
		*out[i] = c->values[i];
	return true;
}
