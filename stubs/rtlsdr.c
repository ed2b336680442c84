/*
 * Stand-in for librtlsdr with simulated RTL2832U dongles, for machines that have no dongle.
 * Only the functions the plug-in calls are here. RTLSDR_STUB_DEVICES sets how many dongles
 * there are (default 2; 0 for none): device 0 has an R820T tuner, device 1 an E4000. Each
 * opened device keeps its settings; rtlsdr_read_async sends unsigned 8-bit I/Q of a complex
 * tone over a small DC offset, paced to the sample rate, until rtlsdr_cancel_async.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*rtlsdr_read_async_cb_t)(unsigned char *buf, uint32_t len, void *ctx);

typedef struct rtlsdr_dev {
    uint32_t index;
    const int *gains;
    int gain_count;
    int offset_supported;
    uint32_t center_freq;
    uint32_t sample_rate;
    int gain;
    int manual_gain;
    int agc;
    int direct_sampling;
    int offset_tuning;
    int ppm;
    int bias_tee;
    volatile int cancel;
} rtlsdr_dev_t;

static const int r820t_gains[] = { 0, 9, 14, 27, 37, 77, 87, 125, 144, 157, 166, 197, 207, 229, 254,
    280, 297, 328, 338, 364, 372, 386, 402, 421, 434, 439, 445, 480, 496 };
static const int e4000_gains[] = { -10, 15, 40, 65, 90, 115, 140, 165, 190, 215, 240, 290, 340, 420 };

#define TONE_AMPLITUDE 100.0
#define TONE_PERIOD 64
#define DC_OFFSET 4

uint32_t rtlsdr_get_device_count(void)
{
    const char *count = getenv("RTLSDR_STUB_DEVICES");
    return count ? (uint32_t)atoi(count) : 2;
}

const char *rtlsdr_get_device_name(uint32_t index)
{
    return index < rtlsdr_get_device_count() ? "Generic RTL2832U OEM" : "";
}

int rtlsdr_get_device_usb_strings(uint32_t index, char *manufact, char *product, char *serial)
{
    if (index >= rtlsdr_get_device_count())
        return -1;
    if (manufact)
        strcpy(manufact, "Realtek");
    if (product)
        strcpy(product, "RTL2838UHIDIR");
    if (serial)
        snprintf(serial, 256, "%08u", index + 1);
    return 0;
}

int rtlsdr_open(rtlsdr_dev_t **dev, uint32_t index)
{
    rtlsdr_dev_t *d;

    *dev = NULL;
    if (index >= rtlsdr_get_device_count())
        return -1;

    d = calloc(1, sizeof(*d));
    if (!d)
        return -1;
    d->index = index;
    if (index == 0) {
        d->gains = r820t_gains;
        d->gain_count = sizeof(r820t_gains) / sizeof(r820t_gains[0]);
    } else {
        d->gains = e4000_gains;
        d->gain_count = sizeof(e4000_gains) / sizeof(e4000_gains[0]);
        d->offset_supported = 1;
    }
    *dev = d;
    return 0;
}

int rtlsdr_close(rtlsdr_dev_t *dev)
{
    if (!dev)
        return -1;
    free(dev);
    return 0;
}

int rtlsdr_set_center_freq(rtlsdr_dev_t *dev, uint32_t freq)
{
    if (!dev)
        return -1;
    if (dev->direct_sampling ? freq > 28800000 : (freq < 24000000 || freq > 1766000000))
        return -1;
    dev->center_freq = freq;
    return 0;
}

uint32_t rtlsdr_get_center_freq(rtlsdr_dev_t *dev)
{
    return dev ? dev->center_freq : 0;
}

int rtlsdr_set_freq_correction(rtlsdr_dev_t *dev, int ppm)
{
    if (!dev)
        return -1;
    dev->ppm = ppm;
    return 0;
}

int rtlsdr_get_freq_correction(rtlsdr_dev_t *dev)
{
    return dev ? dev->ppm : 0;
}

int rtlsdr_get_tuner_gains(rtlsdr_dev_t *dev, int *gains)
{
    if (!dev)
        return -1;
    if (gains)
        memcpy(gains, dev->gains, dev->gain_count * sizeof(int));
    return dev->gain_count;
}

int rtlsdr_set_tuner_gain(rtlsdr_dev_t *dev, int gain)
{
    if (!dev)
        return -1;
    dev->gain = gain;
    return 0;
}

int rtlsdr_get_tuner_gain(rtlsdr_dev_t *dev)
{
    return dev ? dev->gain : 0;
}

int rtlsdr_set_tuner_gain_mode(rtlsdr_dev_t *dev, int manual)
{
    if (!dev)
        return -1;
    dev->manual_gain = manual;
    return 0;
}

int rtlsdr_set_sample_rate(rtlsdr_dev_t *dev, uint32_t rate)
{
    if (!dev)
        return -1;
    /* The rates the RTL2832U can resample to. */
    if (rate <= 225000 || rate > 3200000 || (rate > 300000 && rate <= 900000))
        return -22;
    dev->sample_rate = rate;
    return 0;
}

uint32_t rtlsdr_get_sample_rate(rtlsdr_dev_t *dev)
{
    return dev ? dev->sample_rate : 0;
}

int rtlsdr_set_agc_mode(rtlsdr_dev_t *dev, int on)
{
    if (!dev)
        return -1;
    dev->agc = on;
    return 0;
}

int rtlsdr_set_direct_sampling(rtlsdr_dev_t *dev, int on)
{
    if (!dev || on < 0 || on > 2)
        return -1;
    dev->direct_sampling = on;
    return 0;
}

int rtlsdr_set_offset_tuning(rtlsdr_dev_t *dev, int on)
{
    if (!dev)
        return -1;
    if (!dev->offset_supported)
        return -2;
    dev->offset_tuning = on;
    return 0;
}

int rtlsdr_set_bias_tee(rtlsdr_dev_t *dev, int on)
{
    if (!dev)
        return -1;
    dev->bias_tee = on ? 1 : 0;
    return 0;
}

int rtlsdr_get_bias_tee(rtlsdr_dev_t *dev)
{
    return dev ? dev->bias_tee : 0;
}

int rtlsdr_reset_buffer(rtlsdr_dev_t *dev)
{
    if (!dev)
        return -1;
    dev->cancel = 0;
    return 0;
}

int rtlsdr_read_async(rtlsdr_dev_t *dev, rtlsdr_read_async_cb_t cb, void *ctx, uint32_t buf_num, uint32_t buf_len)
{
    unsigned char *buf;
    uint64_t sample = 0;
    uint32_t i;

    (void)buf_num;
    if (!dev || !cb)
        return -1;
    if (buf_len == 0)
        buf_len = 16 * 32 * 512;
    buf = malloc(buf_len);
    if (!buf)
        return -1;

    while (!dev->cancel) {
        struct timespec pause;
        double seconds;

        for (i = 0; i + 1 < buf_len; i += 2, sample++) {
            double phase = 2.0 * M_PI * (double)(sample % TONE_PERIOD) / TONE_PERIOD;
            buf[i] = (unsigned char)(127 + DC_OFFSET + lround(TONE_AMPLITUDE * cos(phase)));
            buf[i + 1] = (unsigned char)(127 + DC_OFFSET + lround(TONE_AMPLITUDE * sin(phase)));
        }
        cb(buf, buf_len, ctx);

        seconds = dev->sample_rate ? (double)(buf_len / 2) / dev->sample_rate : 0.01;
        pause.tv_sec = (time_t)seconds;
        pause.tv_nsec = (long)((seconds - (double)pause.tv_sec) * 1e9);
        nanosleep(&pause, NULL);
    }

    free(buf);
    return 0;
}

int rtlsdr_cancel_async(rtlsdr_dev_t *dev)
{
    if (!dev)
        return -1;
    dev->cancel = 1;
    return 0;
}
