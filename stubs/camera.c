/*
 * Stand-in for the camera (a QHY8 Pro class CCD) and its vendor libraries QHYCAM.dll, QHY8DLL.dll and
 * bioCCDDLL.dll: no camera is here. The build compiles this file into libQHYCAM.so, libQHY8DLL.so and
 * libbioCCDDLL.so. It keeps the registers, times the exposure and reads out pixels computed from them.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct
{
    char *devname;
    unsigned char Gain;
    unsigned char Offset;
    unsigned int Exptime;
    unsigned char HBIN;
    unsigned char VBIN;
    unsigned short LineSize;
    unsigned short VerticalSize;
    unsigned short SKIP_TOP;
    unsigned short SKIP_BOTTOM;
    unsigned short LiveVideo_BeginLine;
    unsigned short AnitInterlace;
    unsigned char MultiFieldBIN;
    unsigned char AMPVOLTAGE;
    unsigned char DownloadSpeed;
    unsigned char TgateMode;
    unsigned char ShortExposure;
    unsigned char VSUB;
    unsigned char CLAMP;
    unsigned char TransferBIT;
    unsigned char TopSkipNull;
    unsigned short TopSkipPix;
    unsigned char MechanicalShutterMode;
    unsigned char DownloadCloseTEC;
    unsigned char SDRAM_MAXSIZE;
    unsigned short ClockADJ;
    unsigned char Trig;
    unsigned char MotorHeating;
    unsigned char WindowHeater;
    unsigned char ADCSEL;
} CCDREG;

static CCDREG Registers;
static volatile int Exposing = 0;
static volatile int ForcedStop = 0;
static volatile double ExposureStart = 0;
static volatile double ExposureStop = 0;
static double SensorTemp = 25;

static double NowMs(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000.0 + now.tv_nsec / 1000000.0;
}

unsigned char openCamera(const char *devname)
{
    return strcmp(devname, "QHY8P-0") == 0 ? 1 : 0;
}

unsigned char closeCamera(const char *devname)
{
    return 1;
}

void getCameraCode(const char *devname, unsigned char *buffer)
{
    buffer[0] = 0x21;
    buffer[1] = 0;
    buffer[2] = 7;
}

void sendRegisterQHYCCDOld(CCDREG reg, unsigned int P_Size, unsigned int *Total_P, unsigned int *PatchNumber)
{
    unsigned int bytes = (reg.TopSkipPix + (unsigned int)reg.LineSize * reg.VerticalSize) * 2;

    Registers = reg;
    Registers.devname = NULL;
    *Total_P = (bytes + P_Size - 1) / P_Size;
    *PatchNumber = *Total_P * P_Size - bytes;
}

void beginVideo(const char *devname)
{
    ForcedStop = 0;
    ExposureStart = NowMs();
    Exposing = 1;
}

void sendForceStop(const char *devname)
{
    ExposureStop = NowMs();
    ForcedStop = 1;
}

void sendAbortCapture(const char *devname)
{
    Exposing = 0;
}

unsigned char readUSB2B(const char *devname, unsigned int P_size, unsigned int Total_P, unsigned char *ImgData,
                        unsigned int *Posi)
{
    unsigned int pixels = (unsigned int)Registers.LineSize * Registers.VerticalSize;
    unsigned int base, i, p, value;
    double exposed;

    while (Exposing && !ForcedStop && NowMs() - ExposureStart < Registers.Exptime)
        usleep(1000);
    if (!Exposing)
        return 0;
    Exposing = 0;
    exposed = ForcedStop ? ExposureStop - ExposureStart : Registers.Exptime;
    if (exposed > Registers.Exptime)
        exposed = Registers.Exptime;
    base = Registers.Offset + Registers.Gain + (unsigned int)(exposed / 10) + Registers.SKIP_TOP;
    for (p = 0; p < Total_P; p++)
    {
        for (i = p * P_size / 2; i < (p + 1) * P_size / 2; i++)
        {
            value = 0;
            if (i >= Registers.TopSkipPix && i - Registers.TopSkipPix < pixels)
                value = base + (i - Registers.TopSkipPix) / Registers.LineSize;
            if (value > 65535)
                value = 65535;
            ImgData[2 * i] = value & 0xff;
            ImgData[2 * i + 1] = value >> 8;
        }
        (*Posi)++;
    }
    return 1;
}

/* The stand-in's raw data is already the image: the conversions only drop the padding words in front. */
static void MoveImage(unsigned char *ImgData, int x, int y, unsigned int PixShift)
{
    memmove(ImgData, ImgData + 2 * PixShift, 2 * (size_t)x * y);
}

void ConvertQHY8DataBIN11(unsigned char *ImgData, int x, int y, unsigned int PixShift)
{
    MoveImage(ImgData, x, y, PixShift);
}

void ConvertQHY8DataBIN22(unsigned char *ImgData, int x, int y, unsigned int PixShift)
{
    MoveImage(ImgData, x, y, PixShift);
}

void ConvertQHY8DataBIN44(unsigned char *ImgData, int x, int y, unsigned int PixShift)
{
    MoveImage(ImgData, x, y, PixShift);
}

/* Holding the sensor at t takes (25 - t) * 6 PWM; each call moves it at most 1 degree toward the target. */
void TempControl(const char *devname, double targetTemp, unsigned char maxPWM, double *currentTemp,
                 unsigned char *currentPWM)
{
    double coldest = 25 - maxPWM / 6.0;
    double goal = targetTemp < coldest ? coldest : targetTemp;
    double pwm;

    if (SensorTemp > goal + 1)
        SensorTemp -= 1;
    else if (SensorTemp < goal - 1)
        SensorTemp += 1;
    else
        SensorTemp = goal;
    pwm = (25 - SensorTemp) * 6;
    *currentTemp = SensorTemp;
    *currentPWM = pwm < 0 ? 0 : pwm > maxPWM ? maxPWM : (unsigned char)pwm;
}

void setBioCCDGuider_INT(const char *devname, unsigned char guideCommand, unsigned short guidePulse)
{
    fprintf(stderr, "guider: direction bits %d, pulse %d ms\n", guideCommand, guidePulse);
}
