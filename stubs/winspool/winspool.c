/* Stand-in for the Windows print spooler (winspool.drv), built off Windows only, for the calls
   of RawPrinterHelper (Brinevex.Pos.Print). A printer is the file named as the printer: the RAW
   data that a document writes to it is appended to that file. */
#include <stdint.h>
#include <stdio.h>

int64_t OpenPrinter(const uint16_t *name, FILE **printer, int32_t defaults)
{
    char path[4096];
    int i = 0;

    for (; name[i] != 0 && i < (int)sizeof(path) - 1; i++)
    {
        path[i] = (char)name[i];
    }
    path[i] = 0;

    *printer = fopen(path, "ab");
    return *printer != NULL;
}

int64_t StartDocPrinter(FILE *printer, int32_t level, void *documentInformation)
{
    return printer != NULL;
}

int32_t StartPagePrinter(FILE *printer)
{
    return printer != NULL;
}

int64_t WritePrinter(FILE *printer, const char *data, int32_t count, int32_t *written)
{
    *written = printer != NULL ? (int32_t)fwrite(data, 1, (size_t)count, printer) : 0;
    return *written == count;
}

int64_t EndPagePrinter(FILE *printer)
{
    return printer != NULL && fflush(printer) == 0;
}

int64_t EndDocPrinter(FILE *printer)
{
    return printer != NULL;
}

int64_t ClosePrinter(FILE *printer)
{
    return printer != NULL && fclose(printer) == 0;
}
