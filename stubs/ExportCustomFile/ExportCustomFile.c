/*
 * Stand-in for the tax office's ExportCustomFile.dll, a Windows-only library that cannot be had here.
 * It reads the file embedded in a Hometax PDF (opened from its path or its bytes, with the password
 * given) through Debian's poppler-glib. Only the calls that HometaxPdfManager makes are here.
 * Codes: -10 no file or a damaged PDF, -11 no embedded file of that name, -13 no buffer, -200 wrong password.
 */
#include <poppler.h>
#include <string.h>

static gboolean append(const gchar *data, gsize count, gpointer bytes, GError **error)
{
    g_byte_array_append(bytes, (const guint8 *)data, count);
    return TRUE;
}

static int extract(PopplerDocument *doc, GError *error, const char *name, unsigned char *buffer)
{
    int result = -11;
    GList *list, *item;

    if (doc == NULL)
    {
        result = (error != NULL && error->domain == POPPLER_ERROR && error->code == POPPLER_ERROR_ENCRYPTED) ? -200 : -10;
        g_clear_error(&error);
        return result;
    }
    list = poppler_document_get_attachments(doc);
    for (item = list; item != NULL; item = item->next)
    {
        PopplerAttachment *attachment = item->data;
        if (result == -11 && attachment->name != NULL && strcmp(attachment->name, name) == 0)
        {
            GByteArray *bytes = g_byte_array_new();
            poppler_attachment_save_to_callback(attachment, append, bytes, NULL);
            result = (int)bytes->len;
            if (buffer != NULL)
            {
                memcpy(buffer, bytes->data, bytes->len);
            }
            g_byte_array_unref(bytes);
        }
    }
    g_list_free_full(list, g_object_unref);
    g_object_unref(doc);
    return result;
}

static int from_path(const char *path, const char *password, const char *name, unsigned char *buffer)
{
    GError *error = NULL;
    gchar *full = g_canonicalize_filename(path, NULL);
    gchar *uri = g_filename_to_uri(full, NULL, NULL);
    PopplerDocument *doc = poppler_document_new_from_file(uri, password, &error);
    g_free(uri);
    g_free(full);
    return extract(doc, error, name, buffer);
}

static int from_bytes(const unsigned char *data, int length, const char *password, const char *name, unsigned char *buffer)
{
    GError *error = NULL;
    GBytes *bytes = g_bytes_new(data, length);
    GInputStream *stream = g_memory_input_stream_new_from_bytes(bytes);
    PopplerDocument *doc = poppler_document_new_from_stream(stream, length, password, NULL, &error);
    g_object_unref(stream);
    g_bytes_unref(bytes);
    return extract(doc, error, name, buffer);
}

int NTS_GetFileSize(const char *path, const char *password, const char *name, int bAnsi)
{
    return from_path(path, password, name, NULL);
}

int NTS_GetFileBuf(const char *path, const char *password, const char *name, unsigned char *buffer, int bAnsi)
{
    return buffer == NULL ? -13 : from_path(path, password, name, buffer);
}

int NTS_GetFileSizeEx(const unsigned char *data, int length, const char *password, const char *name, int bAnsi)
{
    return from_bytes(data, length, password, name, NULL);
}

int NTS_GetFileBufEx(const unsigned char *data, int length, const char *password, const char *name, unsigned char *buffer, int bAnsi)
{
    return buffer == NULL ? -13 : from_bytes(data, length, password, name, buffer);
}
