/* Stand-in for Windows' print spooler (winspool.drv): OpenPrinter, ClosePrinter, AddForm, DeleteForm only.
   A plain in-memory spooler: any printer name (or NULL for the spooler itself) opens; each printer keeps its own
   list of forms. Mono maps DllImport("winspool.drv") to libwinspool.drv.so; CharSet.Auto strings arrive as UTF-8. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    uint32_t Flags;
    const char *pName;
    uint32_t SizeWidth, SizeHeight;
    uint32_t ImageableAreaLeft, ImageableAreaTop, ImageableAreaRight, ImageableAreaBottom;
} FORM_INFO_1;

typedef struct Form { char *name; struct Form *next; } Form;
typedef struct Printer { char *name; Form *forms; struct Printer *next; } Printer;

static Printer *printers;

static Printer *find_printer(const char *name)
{
    if (!name) name = "";
    for (Printer *p = printers; p; p = p->next)
        if (strcmp(p->name, name) == 0) return p;
    Printer *p = calloc(1, sizeof *p);
    p->name = strdup(name);
    p->next = printers;
    printers = p;
    return p;
}

int OpenPrinter(const char *name, void **handle, void *defaults)
{
    (void)defaults;
    *handle = find_printer(name);
    return 1;
}

int ClosePrinter(void *handle) { return handle != NULL; }

int AddForm(void *handle, uint32_t level, const FORM_INFO_1 *form)
{
    Printer *p = handle;
    if (!p || level != 1 || !form || !form->pName) return 0;
    for (Form *f = p->forms; f; f = f->next)
        if (strcmp(f->name, form->pName) == 0) return 0; /* ERROR_FILE_EXISTS */
    Form *f = calloc(1, sizeof *f);
    f->name = strdup(form->pName);
    f->next = p->forms;
    p->forms = f;
    return 1;
}

int DeleteForm(void *handle, const char *name)
{
    Printer *p = handle;
    if (!p || !name) return 0;
    for (Form **f = &p->forms; *f; f = &(*f)->next)
        if (strcmp((*f)->name, name) == 0) {
            Form *gone = *f;
            *f = gone->next;
            free(gone->name);
            free(gone);
            return 1;
        }
    return 0;
}
