/*
 * Stand-in for user32.dll's SendMessage, for running under Mono where no user32.dll exists.
 * It serves the two list box messages that DirectoryList.SearchFor sends and nothing else:
 * LB_DIR fills the ListBox behind hWnd with the entries of a folder that match a wildcard,
 * LB_GETCOUNT returns how many items it holds. The managed ListBox is reached through Mono's
 * embedding API, whose symbols the mono binary exports.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

#define LB_GETCOUNT 0x18B
#define LB_DIR 0x18D
#define LB_ERR (-1)
#define DDL_DIRECTORY 0x10

static MonoObject *invoke(MonoObject *target, const char *name, int nargs, void **args)
{
    MonoClass *klass = mono_object_get_class(target);
    MonoMethod *method = NULL;
    for (; klass != NULL && method == NULL; klass = mono_class_get_parent(klass))
        method = mono_class_get_method_from_name(klass, name, nargs);
    return mono_runtime_invoke(method, target, args, NULL);
}

/* Control.FromHandle(hWnd).Items */
static MonoObject *list_items(void *hWnd)
{
    MonoImage *forms = mono_image_loaded("System.Windows.Forms");
    MonoClass *control = mono_class_from_name(forms, "System.Windows.Forms", "Control");
    void *args[1] = { &hWnd };
    MonoObject *listbox = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), NULL, args, NULL);
    return invoke(listbox, "get_Items", 0, NULL);
}

static int list_dir(MonoObject *items, unsigned int attributes, const char *pattern)
{
    char folder[4096], path[8192], name[1024];
    const char *wildcard;
    struct dirent **entries;
    struct stat info;
    int i, n, last = LB_ERR;
    char *slash, *p;

    snprintf(folder, sizeof folder, "%s", pattern);
    for (p = folder; *p; p++)
        if (*p == '\\')
            *p = '/';
    slash = strrchr(folder, '/');
    if (slash == NULL) {
        wildcard = pattern;
        strcpy(folder, ".");
    } else {
        wildcard = pattern + (slash - folder) + 1;
        slash[slash == folder ? 1 : 0] = '\0';
    }
    if (strcmp(wildcard, "*.*") == 0)
        wildcard = "*";
    n = scandir(folder, &entries, NULL, alphasort);
    if (n < 0)
        return LB_ERR;
    for (i = 0; i < n; i++) {
        const char *entry = entries[i]->d_name;
        snprintf(path, sizeof path, "%s/%s", folder, entry);
        if (strcmp(entry, ".") != 0 && strcmp(entry, "..") != 0
            && fnmatch(wildcard, entry, FNM_CASEFOLD) == 0 && stat(path, &info) == 0
            && (!S_ISDIR(info.st_mode) || (attributes & DDL_DIRECTORY))) {
            void *args[1];
            snprintf(name, sizeof name, S_ISDIR(info.st_mode) ? "[%s]" : "%s", entry);
            args[0] = mono_string_new(mono_domain_get(), name);
            last = *(int *)mono_object_unbox(invoke(items, "Add", 1, args));
        }
        free(entries[i]);
    }
    free(entries);
    return last;
}

int SendMessage(void *hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    if (msg == LB_DIR)
        return list_dir(list_items(hWnd), (unsigned int)wParam, (const char *)lParam);
    if (msg == LB_GETCOUNT)
        return *(int *)mono_object_unbox(invoke(list_items(hWnd), "get_Count", 0, NULL));
    return 0;
}
