/*
 * Stand-in for ML_TDR_API.dll, the TDR instrument's native API, built to libML_TDR_API.so for
 * the dllmap in IXROREL.TDR.Wrapper.dll.config. There is no instrument here: it keeps state per
 * instance byte and does plain work from its inputs. Measurements read waveform files, one per
 * channel that is on, in the text format of the TORVAVIK-API stand-in (one "time value" pair per
 * line); without them a measurement fails.
 */
#include "instrument.h"

#define CHANNELS 8 /* APIReadS21Values hands out eight channels */

static struct tdr {
	bool connected;
	char ip[64];
	int channels, on[CHANNELS], resolution, frequency_resolution;
	double time_base, frequency_base;
	double *data[CHANNELS], *reference[CHANNELS];
	int points, reference_points;
	bool gated[CHANNELS];
	int gate_start[CHANNELS], gate_end[CHANNELS];
} tdrs[256];

static bool connected(unsigned short instance)
{
	return instance < 256 && tdrs[instance].connected;
}

#define CONNECTED_OR(fail) struct tdr *d = &tdrs[instance]; if (!d->connected) return fail

bool APIConnect(unsigned char instance, const char *IP, int isCoherent)
{
	struct tdr *d = &tdrs[instance];
	for (int ch = 0; ch < CHANNELS; ch++) {
		free(d->data[ch]);
		free(d->reference[ch]);
	}
	memset(d, 0, sizeof(*d));
	if (!IP || !*IP)
		return false;
	snprintf(d->ip, sizeof(d->ip), "%s", IP);
	return d->connected = true;
}

bool APIChangeIP(unsigned char instance, const char *IPToChange)
{
	CONNECTED_OR(false);
	if (!IPToChange || !*IPToChange)
		return false;
	snprintf(d->ip, sizeof(d->ip), "%s", IPToChange);
	return true;
}

bool APIDisconnect(unsigned char instance)
{
	CONNECTED_OR(false);
	d->connected = false;
	return true;
}

/* timeBase is the time between samples and timeResolution the points of a waveform. */
bool APIConfigureTDR(unsigned char instance, int pulseMode, int *channelsConfiguration, int channelsConfigurationSize,
	int averagingType, int numberOfAverages, int aveargePosistiveNegativeTDR, double lpfCutOffFreq, double voltageAmplitude,
	double *timeBase, int *timeResolution, double *frequencyBase, int *frequencyResolution,
	int ForceConfigureSI, int IsTimeDomain, int clockMode)
{
	CONNECTED_OR(false);
	if (!(*timeBase > 0 && *timeResolution > 0) || channelsConfigurationSize > CHANNELS)
		return false;
	d->channels = channelsConfigurationSize;
	for (int ch = 0; ch < d->channels; ch++)
		d->on[ch] = channelsConfiguration[ch] != 0;
	d->time_base = *timeBase;
	d->resolution = *timeResolution;
	d->frequency_base = *frequencyBase = 1 / (*timeBase * *timeResolution);
	d->frequency_resolution = *frequencyResolution = *timeResolution / 2;
	return true;
}

/* Centred moving average over window samples, over those that exist near the ends. */
static double *smooth(const double *v, int n, int window)
{
	double *out = malloc(sizeof(double) * (n ? n : 1));
	for (int i = 0; i < n; i++) {
		int lo = window > 1 ? i - window / 2 : i, hi = window > 1 ? i + (window - 1) / 2 : i;
		double s = 0;
		lo = lo < 0 ? 0 : lo;
		hi = hi >= n ? n - 1 : hi;
		for (int j = lo; j <= hi; j++)
			s += v[j];
		out[i] = s / (hi - lo + 1);
	}
	return out;
}

/* File j holds the waveform of the j-th channel that is on; its values, at most timeResolution
 * of them, smoothed, go to rows[channel]. *points gets the fewest values of any file. */
static bool load(struct tdr *d, const char **paths, int n, int window, double **rows, int *points)
{
	if (n <= 0 || d->resolution <= 0)
		return false;
	*points = d->resolution;
	for (int ch = 0, j = 0; ch < d->channels; ch++) {
		free(rows[ch]);
		rows[ch] = NULL;
		if (!d->on[ch] || j >= n)
			continue;
		double *t, *v;
		int m = read_wave(paths[j++], &t, &v);
		if (m < 0)
			return false;
		m = m < d->resolution ? m : d->resolution;
		*points = m < *points ? m : *points;
		rows[ch] = smooth(v, m, window);
		free(t);
		free(v);
	}
	return true;
}

bool APIGetMeasurementData(unsigned char instance, const char **path, int size, int smoothingAverageWindowSize)
{
	CONNECTED_OR(false);
	if (!load(d, path, size, smoothingAverageWindowSize, d->data, &d->points))
		return false;
	for (int ch = 0; ch < d->channels; ch++)
		for (int i = 0; d->data[ch] && d->reference[ch] && i < d->points && i < d->reference_points; i++)
			d->data[ch][i] -= d->reference[ch][i];
	return true;
}

/* With paths, loads them as the reference; without, takes the latest measurement. */
bool APISetAsReference(unsigned char instance, const char **path, int size)
{
	CONNECTED_OR(false);
	if (size > 0)
		return load(d, path, size, 1, d->reference, &d->reference_points);
	for (int ch = 0; ch < d->channels; ch++) {
		free(d->reference[ch]);
		d->reference[ch] = NULL;
		if (d->data[ch]) {
			d->reference[ch] = malloc(sizeof(double) * d->points);
			memcpy(d->reference[ch], d->data[ch], sizeof(double) * d->points);
		}
	}
	d->reference_points = d->points;
	return true;
}

int APIReadTDRChannel(unsigned char instance, double *yValues, int channelNumber, int size)
{
	CONNECTED_OR(-1);
	if (channelNumber < 0 || channelNumber >= d->channels || !d->data[channelNumber])
		return 0;
	int n = d->points < size ? d->points : size;
	memcpy(yValues, d->data[channelNumber], sizeof(double) * n);
	return n;
}

int APIReadTDRValues(unsigned char instance, double **y0Values, int size)
{
	CONNECTED_OR(-1);
	int n = 0;
	for (int ch = 0; ch < d->channels; ch++)
		if (d->data[ch])
			n = APIReadTDRChannel(instance, y0Values[ch], ch, size);
	return n;
}

/* Each channel's DFT at frequency k * frequencyBase, for k < frequencyResolution and < size:
 * into the rows of mag (dB), phase (radians) or values, whichever is given. */
static int s21(struct tdr *d, double *frequencies, double **mag, double **phase, double complex **values, int size)
{
	int n = d->frequency_resolution < size ? d->frequency_resolution : size;
	if (!d->points)
		return 0;
	for (int k = 0; k < n; k++)
		frequencies[k] = k * d->frequency_base;
	for (int ch = 0; ch < d->channels; ch++)
		for (int k = 0; d->data[ch] && k < n; k++) {
			double complex s = dft(d->data[ch], d->points, k);
			if (mag)
				mag[ch][k] = 20 * log10(cabs(s));
			if (phase)
				phase[ch][k] = carg(s);
			if (values)
				values[ch][k] = s;
		}
	return n;
}

int APIReadS21MagValues(unsigned char instance, double *frequencyValues, double **yMagValues, int size)
{
	CONNECTED_OR(-1);
	return s21(d, frequencyValues, yMagValues, NULL, NULL, size);
}

int APIReadS21PhaseValues(unsigned char instance, double *frequencyValues, double **yPhaseValues, int size)
{
	CONNECTED_OR(-1);
	return s21(d, frequencyValues, NULL, yPhaseValues, NULL, size);
}

int APIReadS21ComplexValues(unsigned char instance, double *frequencyValues, double complex **yValues, int size)
{
	CONNECTED_OR(-1);
	return s21(d, frequencyValues, NULL, NULL, yValues, size);
}

/* The frequencies and the dB magnitudes of channels 0 to 7. */
int APIReadS21Values(unsigned char instance, double *frequencyValues, double *y0, double *y1, double *y2, double *y3,
	double *y4, double *y5, double *y6, double *y7, int size)
{
	CONNECTED_OR(-1);
	double *rows[CHANNELS] = { y0, y1, y2, y3, y4, y5, y6, y7 };
	return s21(d, frequencyValues, rows, NULL, NULL, size);
}

bool APIGetTimeBase(unsigned char instance, double *timeBase)
{
	CONNECTED_OR(false);
	*timeBase = d->time_base;
	return true;
}

bool APIGetSamplingFrequency(unsigned char instance, double *Fs)
{
	CONNECTED_OR(false);
	*Fs = 1 / d->time_base;
	return true;
}

/* For the connected IP and a channel that is on: A = 1, B = 0, T = 0, Tx = 0. */
bool APIReadScopeCalibration(unsigned char instance, const char *IP, int chIndex, double lineRate, double *A, double *B, double *T, double *Tx)
{
	CONNECTED_OR(false);
	if (strcmp(IP, d->ip) || chIndex < 0 || chIndex >= d->channels || !d->on[chIndex])
		return false;
	*A = 1;
	*B = *T = *Tx = 0;
	return true;
}

bool APISetGatingBoundaries(unsigned char instance, int channelIndx, int startIndx, int endIndx)
{
	CONNECTED_OR(false);
	if (channelIndx < 0 || channelIndx >= d->channels || startIndx > endIndx || endIndx >= d->resolution)
		return false;
	d->gated[channelIndx] = true;
	d->gate_start[channelIndx] = startIndx;
	d->gate_end[channelIndx] = endIndx;
	return true;
}

bool APIGetGatingBoundaries(unsigned char instance, int channelIndx, int *startIndx, int *endIndx)
{
	CONNECTED_OR(false);
	if (channelIndx < 0 || channelIndx >= d->channels)
		return false;
	*startIndx = d->gated[channelIndx] ? d->gate_start[channelIndx] : 0;
	*endIndx = d->gated[channelIndx] ? d->gate_end[channelIndx] : d->resolution - 1;
	return true;
}
