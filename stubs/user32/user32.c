/*
 * Stand-in for Windows' user32.dll under Mono, which has none. It is not Windows: it answers
 * the four calls the program makes (GetScrollInfo, IsIconic, ShowWindow, SetForegroundWindow)
 * from the Windows Forms control that owns the handle, reached through Control.FromHandle with
 * the embedding API that the running mono exports. Built as libuser32.so; with its folder on
 * LD_LIBRARY_PATH, Mono loads it for "user32.dll". It is not linked against libmono.
 */
#include <stdint.h>
#include <stdio.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/debug-helpers.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

#define SB_VERT 1
#define SW_SHOW 5
#define SW_RESTORE 9
#define FORM_NORMAL 0
#define FORM_MINIMIZED 1

typedef struct {
    uint32_t cbSize, fMask;
    int32_t nMin, nMax;
    uint32_t nPage;
    int32_t nPos, nTrackPos;
} SCROLLINFO;

static MonoClass *winforms_class(const char *name)
{
    MonoImage *image = mono_image_loaded("System.Windows.Forms");
    return image ? mono_class_from_name(image, "System.Windows.Forms", name) : NULL;
}

/* Calls the method class_name:desc, desc being "Name(argtypes)", on obj, or statically when obj
 * is NULL. Sets *ok to 0 when the method is not there or throws. */
static MonoObject *call(const char *class_name, const char *desc, void *obj, void **args, int *ok)
{
    char full[128];
    MonoClass *klass = winforms_class(class_name);
    MonoMethodDesc *d;
    MonoMethod *method = NULL;
    MonoObject *exc = NULL, *result;
    snprintf(full, sizeof full, "%s:%s", class_name, desc);
    d = mono_method_desc_new(full, 0);
    if (klass && d) method = mono_method_desc_search_in_class(d, klass);
    if (d) mono_method_desc_free(d);
    if (!method) { *ok = 0; return NULL; }
    result = mono_runtime_invoke(method, obj, args, &exc);
    if (exc) *ok = 0;
    return result;
}

static int32_t call_int(const char *class_name, const char *desc, void *obj, int *ok)
{
    MonoObject *boxed = call(class_name, desc, obj, NULL, ok);
    return *ok && boxed ? *(int32_t *)mono_object_unbox(boxed) : 0;
}

static MonoObject *control_from_handle(void *hwnd)
{
    int ok = 1;
    void *args[] = { &hwnd };
    MonoObject *control = call("Control", "FromHandle(intptr)", NULL, args, &ok);
    return ok ? control : NULL;
}

/* Only forms answer the window calls. */
static MonoObject *form_from_handle(void *hwnd)
{
    MonoObject *control = control_from_handle(hwnd);
    MonoClass *form = winforms_class("Form");
    return control && form && mono_object_isinst(control, form) ? control : NULL;
}

int GetScrollInfo(void *hwnd, int bar, SCROLLINFO *si)
{
    MonoObject *control = control_from_handle(hwnd);
    MonoClass *box = winforms_class("TextBoxBase");
    MonoClassField *field = box ? mono_class_get_field_from_name(box, "vscroll") : NULL;
    MonoObject *scroll = NULL;
    int ok = 1;
    if (bar != SB_VERT || !control || !field || !mono_object_isinst(control, box)) return 0;
    mono_field_get_value(control, field, &scroll);
    if (!scroll) return 0;
    si->nMin = call_int("ScrollBar", "get_Minimum()", scroll, &ok);
    si->nMax = call_int("ScrollBar", "get_Maximum()", scroll, &ok);
    si->nPage = (uint32_t)call_int("ScrollBar", "get_LargeChange()", scroll, &ok);
    si->nPos = si->nTrackPos = call_int("ScrollBar", "get_Value()", scroll, &ok);
    return ok;
}

int IsIconic(void *hwnd)
{
    MonoObject *form = form_from_handle(hwnd);
    int ok = 1;
    return form && call_int("Form", "get_WindowState()", form, &ok) == FORM_MINIMIZED && ok;
}

int ShowWindow(void *hwnd, int cmd)
{
    MonoObject *form = form_from_handle(hwnd);
    int ok = 1, was_visible, state = FORM_NORMAL;
    MonoBoolean visible = 1;
    void *state_arg[] = { &state }, *visible_arg[] = { &visible };
    MonoObject *boxed;
    if (!form) return 0;
    boxed = call("Control", "get_Visible()", form, NULL, &ok);
    was_visible = ok && boxed && *(MonoBoolean *)mono_object_unbox(boxed);
    if (cmd == SW_RESTORE) call("Form", "set_WindowState(FormWindowState)", form, state_arg, &ok);
    else if (cmd == SW_SHOW) call("Control", "set_Visible(bool)", form, visible_arg, &ok);
    return was_visible;
}

int SetForegroundWindow(void *hwnd)
{
    MonoObject *form = form_from_handle(hwnd);
    int ok = 1;
    if (!form) return 0;
    call("Form", "Activate()", form, NULL, &ok);
    return ok;
}
