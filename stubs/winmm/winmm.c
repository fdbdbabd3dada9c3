/*
 * Stand-in for Windows' Winmm.dll joystick calls (joyGetNumDevs, joyGetPos,
 * joyGetPosEx), so that JoystickControlUSB runs unchanged on Linux.
 * It is not a joystick driver: at every call it reads the joystick state from
 * the text file joysticks.txt in the working directory. Line 1 is joystick
 * id 0, line 2 id 1 and so on, each line "X Y Z R U V BUTTONS" (axes 0 to
 * 65535, BUTTONS the bit mask of pressed buttons). A missing file or line is
 * an unplugged joystick.
 */
#include <stdio.h>

#define JOYERR_NOERROR 0
#define JOYERR_UNPLUGGED 167

typedef struct
{
    unsigned int wXpos, wYpos, wZpos, wButtons;
} JOYINFO;

typedef struct
{
    unsigned int dwSize, dwFlags;
    unsigned int dwXpos, dwYpos, dwZpos, dwRpos, dwUpos, dwVpos;
    unsigned int dwButtons, dwButtonNumber, dwPOV, dwReserved1, dwReserved2;
} JOYINFOEX;

/* Reads line joyId of joysticks.txt into v (X Y Z R U V BUTTONS); 0 when it is there. */
static int readJoystick(unsigned int joyId, unsigned int v[7])
{
    char line[256];
    unsigned int i = 0;
    int found = 0;
    FILE *f = fopen("joysticks.txt", "r");
    if (f == NULL)
        return JOYERR_UNPLUGGED;
    while (fgets(line, sizeof line, f) != NULL)
    {
        if (i++ == joyId)
        {
            found = sscanf(line, "%u %u %u %u %u %u %u", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6]) == 7;
            break;
        }
    }
    fclose(f);
    return found ? JOYERR_NOERROR : JOYERR_UNPLUGGED;
}

unsigned int joyGetNumDevs(void)
{
    return 16;
}

int joyGetPos(unsigned int joyId, JOYINFO *info)
{
    unsigned int v[7];
    int r = readJoystick(joyId, v);
    if (r == JOYERR_NOERROR)
    {
        info->wXpos = v[0];
        info->wYpos = v[1];
        info->wZpos = v[2];
        info->wButtons = v[6];
    }
    return r;
}

int joyGetPosEx(unsigned int joyId, JOYINFOEX *info)
{
    unsigned int v[7];
    int r = readJoystick(joyId, v);
    if (r == JOYERR_NOERROR)
    {
        info->dwXpos = v[0];
        info->dwYpos = v[1];
        info->dwZpos = v[2];
        info->dwRpos = v[3];
        info->dwUpos = v[4];
        info->dwVpos = v[5];
        info->dwButtons = v[6];
    }
    return r;
}
