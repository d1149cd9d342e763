/* Stand-in for the texture calls of the game's native scripting host (ScriptHookV.dll): not the
   host. createTexture gives each file it can open a new id, -1 for one it can't; drawTexture hands
   each draw to the sink that the game-API stand-in registers, so it lands in that frame's record.
   The host takes Windows paths, so backslashes are read as folder separators here. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*draw_sink)(const char *file, int level, float sizeX, float sizeY, float posX, float posY,
                          float rotation, float r, float g, float b, float a);

static char **files;
static int count;
static draw_sink sink;

void setDrawSink(draw_sink s) { sink = s; }

int createTexture(const char *filename)
{
    char *path = strdup(filename);
    for (char *c = path; *c; c++) if (*c == '\\') *c = '/';
    FILE *f = fopen(path, "rb");
    if (!f) { free(path); return -1; }
    fclose(f);
    files = realloc(files, (count + 1) * sizeof *files);
    files[count] = path;
    return count++;
}

void drawTexture(int id, int instance, int level, int time, float sizeX, float sizeY, float centerX, float centerY,
                 float posX, float posY, float rotation, float scaleFactor, float r, float g, float b, float a)
{
    if (sink && id >= 0 && id < count) sink(files[id], level, sizeX, sizeY, posX, posY, rotation, r, g, b, a);
}
