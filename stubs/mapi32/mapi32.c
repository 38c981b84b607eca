/* Stand-in for Simple MAPI (the MAPI32 library and the mail client behind it), which can't be had
 * here. Exports MAPILogon, MAPILogoff, MAPISendMail, MAPIFindNext, MAPIReadMail, MAPIDeleteMail and
 * MAPIFreeBuffer with Simple MAPI's structures, over the mail folder that the environment variable
 * MAPI32_MAILDIR names:
 *   inbox/<message id>/   from, subject, body (text files), unread (present while unread), files/ (attachments)
 *   outbox/<number>/      to (one "TO: address" or "CC: address" line per recipient), subject, body, files/
 * Built with gcc as libMAPI32.so, the file DllImport("MAPI32") finds on this machine. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint32_t ULONG;
typedef uint32_t FLAGS;
typedef uintptr_t LHANDLE;

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_LOGIN_FAILURE 3
#define MAPI_E_ATTACHMENT_NOT_FOUND 11
#define MAPI_E_UNKNOWN_RECIPIENT 14
#define MAPI_E_NO_MESSAGES 16
#define MAPI_E_INVALID_MESSAGE 17
#define MAPI_E_INVALID_SESSION 19

#define MAPI_UNREAD 0x00000001
#define MAPI_ENVELOPE_ONLY 0x00000040
#define MAPI_PEEK 0x00000080
#define MAPI_SUPPRESS_ATTACH 0x00000800
#define MAPI_ORIG 0
#define MAPI_CC 2

typedef struct
{
    ULONG ulReserved;
    ULONG ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    ULONG ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct
{
    ULONG ulReserved;
    FLAGS flFlags;
    ULONG nPosition;
    char *lpszPathName;
    char *lpszFileName;
    void *lpFileType;
} MapiFileDesc;

typedef struct
{
    ULONG ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    FLAGS flFlags;
    MapiRecipDesc *lpOriginator;
    ULONG nRecipCount;
    MapiRecipDesc *lpRecips;
    ULONG nFileCount;
    MapiFileDesc *lpFiles;
} MapiMessage;

/* What MAPIReadMail hands out: the message first, then what MAPIFreeBuffer frees with it. */
typedef struct
{
    MapiMessage message;
    MapiRecipDesc originator;
    char **names;
    ULONG count;
} ReadBuffer;

static char *join(const char *a, const char *b)
{
    char *path = malloc(strlen(a) + strlen(b) + 2);
    sprintf(path, "%s/%s", a, b);
    return path;
}

static char *read_text(const char *folder, const char *name)
{
    char *path = join(folder, name);
    FILE *file = fopen(path, "rb");
    char *text = NULL;
    long size;
    free(path);
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = calloc(size + 1, 1);
    if (fread(text, 1, size, file) != (size_t)size)
        text[0] = 0;
    fclose(file);
    return text;
}

static int write_text(const char *folder, const char *name, const char *text)
{
    char *path = join(folder, name);
    FILE *file = fopen(path, "wb");
    free(path);
    if (!file)
        return 0;
    if (text)
        fputs(text, file);
    fclose(file);
    return 1;
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb"), *out;
    char buffer[8192];
    size_t n;
    if (!in)
        return 0;
    out = fopen(to, "wb");
    if (!out)
    {
        fclose(in);
        return 0;
    }
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
        fwrite(buffer, 1, n, out);
    fclose(in);
    fclose(out);
    return 1;
}

static int compare_names(const void *a, const void *b)
{
    return strcmp(*(char *const *)a, *(char *const *)b);
}

/* The entries of a folder, sorted; the caller frees each name and the list. */
static char **list(const char *folder, ULONG *count)
{
    DIR *dir = opendir(folder);
    struct dirent *entry;
    char **names = NULL;
    *count = 0;
    if (!dir)
        return NULL;
    while ((entry = readdir(dir)) != NULL)
    {
        if (entry->d_name[0] == '.')
            continue;
        names = realloc(names, (*count + 1) * sizeof(char *));
        names[(*count)++] = strdup(entry->d_name);
    }
    closedir(dir);
    if (*count > 0)
        qsort(names, *count, sizeof(char *), compare_names);
    return names;
}

static void free_list(char **names, ULONG count)
{
    ULONG i;
    for (i = 0; i < count; i++)
        free(names[i]);
    free(names);
}

static void remove_tree(const char *path)
{
    ULONG count, i;
    char **names = list(path, &count);
    for (i = 0; i < count; i++)
    {
        char *child = join(path, names[i]);
        struct stat st;
        if (stat(child, &st) == 0 && S_ISDIR(st.st_mode))
            remove_tree(child);
        else
            unlink(child);
        free(child);
    }
    free_list(names, count);
    rmdir(path);
}

static char *box(const char *name)
{
    const char *root = getenv("MAPI32_MAILDIR");
    return root ? join(root, name) : NULL;
}

/* The inbox folder of a message id, or NULL when there is no such message. */
static char *message_folder(const char *id)
{
    char *inbox = box("inbox"), *folder;
    struct stat st;
    if (!inbox || !id || !*id || strchr(id, '/'))
    {
        free(inbox);
        return NULL;
    }
    folder = join(inbox, id);
    free(inbox);
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode))
    {
        free(folder);
        return NULL;
    }
    return folder;
}

ULONG MAPILogon(uintptr_t ulUIParam, char *lpszProfileName, char *lpszPassword, FLAGS flFlags, ULONG ulReserved, LHANDLE *lplhSession)
{
    const char *root = getenv("MAPI32_MAILDIR");
    struct stat st;
    if (!root || stat(root, &st) != 0 || !S_ISDIR(st.st_mode))
        return MAPI_E_LOGIN_FAILURE;
    *lplhSession = 1;
    return SUCCESS_SUCCESS;
}

ULONG MAPILogoff(LHANDLE lhSession, uintptr_t ulUIParam, FLAGS flFlags, ULONG ulReserved)
{
    return lhSession ? SUCCESS_SUCCESS : MAPI_E_INVALID_SESSION;
}

ULONG MAPISendMail(LHANDLE lhSession, uintptr_t ulUIParam, MapiMessage *lpMessage, FLAGS flFlags, ULONG ulReserved)
{
    char *outbox = box("outbox"), *folder = NULL, *files, number[16];
    ULONG i;
    size_t size = 1;
    char *to;
    int n;
    if (!outbox)
        return MAPI_E_LOGIN_FAILURE;
    for (i = 0; i < lpMessage->nRecipCount; i++)
    {
        MapiRecipDesc *recip = &lpMessage->lpRecips[i];
        const char *address = recip->lpszAddress ? recip->lpszAddress : recip->lpszName;
        if (!address || !*address)
        {
            free(outbox);
            return MAPI_E_UNKNOWN_RECIPIENT;
        }
        size += strlen(address) + 6;
    }
    if (lpMessage->nRecipCount == 0)
    {
        free(outbox);
        return MAPI_E_UNKNOWN_RECIPIENT;
    }
    for (i = 0; i < lpMessage->nFileCount; i++)
        if (access(lpMessage->lpFiles[i].lpszPathName, R_OK) != 0)
        {
            free(outbox);
            return MAPI_E_ATTACHMENT_NOT_FOUND;
        }
    mkdir(outbox, 0755);
    for (n = 1;; n++)
    {
        sprintf(number, "%04d", n);
        folder = join(outbox, number);
        if (mkdir(folder, 0755) == 0)
            break;
        free(folder);
    }
    free(outbox);
    to = calloc(size, 1);
    for (i = 0; i < lpMessage->nRecipCount; i++)
    {
        MapiRecipDesc *recip = &lpMessage->lpRecips[i];
        strcat(to, recip->ulRecipClass == MAPI_CC ? "CC: " : "TO: ");
        strcat(to, recip->lpszAddress ? recip->lpszAddress : recip->lpszName);
        strcat(to, "\n");
    }
    write_text(folder, "to", to);
    write_text(folder, "subject", lpMessage->lpszSubject);
    write_text(folder, "body", lpMessage->lpszNoteText);
    free(to);
    files = join(folder, "files");
    mkdir(files, 0755);
    for (i = 0; i < lpMessage->nFileCount; i++)
    {
        MapiFileDesc *file = &lpMessage->lpFiles[i];
        const char *name = file->lpszFileName ? file->lpszFileName : strrchr(file->lpszPathName, '/');
        char *target;
        name = name ? (name[0] == '/' ? name + 1 : name) : file->lpszPathName;
        target = join(files, name);
        copy_file(file->lpszPathName, target);
        free(target);
    }
    free(files);
    free(folder);
    return SUCCESS_SUCCESS;
}

ULONG MAPIFindNext(LHANDLE lhSession, uintptr_t ulUIParam, char *lpszMessageType, char *lpszSeedMessageID, FLAGS flFlags, ULONG ulReserved, char *lpszMessageID)
{
    char *inbox = box("inbox");
    ULONG count, i;
    char **names;
    ULONG result = MAPI_E_NO_MESSAGES;
    if (!lhSession || !inbox)
    {
        free(inbox);
        return MAPI_E_INVALID_SESSION;
    }
    names = list(inbox, &count);
    free(inbox);
    for (i = 0; i < count; i++)
        if (!lpszSeedMessageID || !*lpszSeedMessageID || strcmp(names[i], lpszSeedMessageID) > 0)
        {
            snprintf(lpszMessageID, 512, "%s", names[i]);
            result = SUCCESS_SUCCESS;
            break;
        }
    free_list(names, count);
    return result;
}

ULONG MAPIReadMail(LHANDLE lhSession, uintptr_t ulUIParam, char *lpszMessageID, FLAGS flFlags, ULONG ulReserved, MapiMessage **lppMessage)
{
    char *folder = message_folder(lpszMessageID), *files, *unread;
    ReadBuffer *buffer;
    ULONG i;
    int envelope = (flFlags & MAPI_ENVELOPE_ONLY) != 0;
    if (!lhSession)
    {
        free(folder);
        return MAPI_E_INVALID_SESSION;
    }
    if (!folder)
        return MAPI_E_INVALID_MESSAGE;
    buffer = calloc(1, sizeof(ReadBuffer));
    buffer->message.lpszSubject = read_text(folder, "subject");
    buffer->message.lpszNoteText = envelope ? NULL : read_text(folder, "body");
    buffer->originator.ulRecipClass = MAPI_ORIG;
    buffer->originator.lpszName = read_text(folder, "from");
    buffer->message.lpOriginator = &buffer->originator;
    unread = join(folder, "unread");
    if (access(unread, F_OK) == 0)
    {
        buffer->message.flFlags |= MAPI_UNREAD;
        if (!(flFlags & MAPI_PEEK))
            unlink(unread);
    }
    free(unread);
    files = join(folder, "files");
    buffer->names = list(files, &buffer->count);
    buffer->message.nFileCount = buffer->count;
    if (buffer->count > 0)
        buffer->message.lpFiles = calloc(buffer->count, sizeof(MapiFileDesc));
    for (i = 0; i < buffer->count; i++)
    {
        buffer->message.lpFiles[i].nPosition = (ULONG)-1;
        buffer->message.lpFiles[i].lpszFileName = buffer->names[i];
        if (!envelope && !(flFlags & MAPI_SUPPRESS_ATTACH))
            buffer->message.lpFiles[i].lpszPathName = join(files, buffer->names[i]);
    }
    free(files);
    free(folder);
    *lppMessage = &buffer->message;
    return SUCCESS_SUCCESS;
}

ULONG MAPIDeleteMail(LHANDLE lhSession, uintptr_t ulUIParam, char *lpszMessageID, FLAGS flFlags, ULONG ulReserved)
{
    char *folder = message_folder(lpszMessageID);
    if (!lhSession)
    {
        free(folder);
        return MAPI_E_INVALID_SESSION;
    }
    if (!folder)
        return MAPI_E_INVALID_MESSAGE;
    remove_tree(folder);
    free(folder);
    return SUCCESS_SUCCESS;
}

ULONG MAPIFreeBuffer(void *pv)
{
    ReadBuffer *buffer = pv;
    ULONG i;
    if (!buffer)
        return SUCCESS_SUCCESS;
    free(buffer->message.lpszSubject);
    free(buffer->message.lpszNoteText);
    free(buffer->originator.lpszName);
    for (i = 0; i < buffer->count; i++)
        free(buffer->message.lpFiles[i].lpszPathName);
    free(buffer->message.lpFiles);
    free_list(buffer->names, buffer->count);
    free(buffer);
    return SUCCESS_SUCCESS;
}
