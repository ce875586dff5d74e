using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// A Win32 handle; the device pipe's is kept in Module1.NativeHandleValue.
/// </summary>
internal unsafe struct NativeHandle
{
    internal void* Handle;
}

internal struct ExceptionTextHolder
{
}

internal struct LockHolder
{
}

internal unsafe struct WideTextBuffer
{
    internal fixed char Text[1024];
}

internal unsafe struct NarrowTextBuffer
{
    internal fixed sbyte Text[256];
}

/// <summary>
/// One node of a parsed JSON text, in cJSON's field order. Siblings are linked by next and prev,
/// an array's or object's items hang from child, and an object item's key is in string.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct cJSON
{
    internal cJSON* next;
    internal cJSON* prev;
    internal cJSON* child;
    internal int type;
    internal sbyte* valuestring;
    internal int valueint;
    internal double valuedouble;
    internal sbyte* @string;
}

internal unsafe struct cJSON_Hooks
{
    internal delegate*<uint, void*> malloc_fn;
    internal delegate*<void*, void> free_fn;
}

/// <summary>
/// The Win32 structures below are only passed as null pointers.
/// </summary>
internal struct _OVERLAPPED
{
}

internal struct _SECURITY_ATTRIBUTES
{
}

internal struct _PROCESS_INFORMATION
{
}

internal struct _STARTUPINFOW
{
}

internal partial class Module1
{
    internal const int cJSON_False = 0;
    internal const int cJSON_True = 1;
    internal const int cJSON_NULL = 2;
    internal const int cJSON_Number = 3;
    internal const int cJSON_String = 4;
    internal const int cJSON_Array = 5;
    internal const int cJSON_Object = 6;
    internal const int cJSON_IsReference = 256;

    /// <summary>
    /// The device's pipe.
    /// </summary>
    internal const string DevicePipeName = @"\\.\pipe\AscentDevice";

    internal static readonly unsafe void* INVALID_HANDLE_VALUE = (void*)-1;

    static unsafe Module1()
    {
        lpszPipename = (char*)Marshal.StringToHGlobalUni(DevicePipeName);
    }

    #region cJSON

    internal static unsafe cJSON* cJSON_New_Item()
    {
        cJSON* node = (cJSON*)MallocHook((uint)sizeof(cJSON));
        if (node != null)
        {
            *node = default;
        }
        return node;
    }

    /// <summary>
    /// Frees the item, its siblings after it and everything below them; referenced children and
    /// strings are left to their owner.
    /// </summary>
    internal static unsafe void cJSON_Delete(cJSON* c)
    {
        while (c != null)
        {
            cJSON* next = c->next;
            if ((c->type & cJSON_IsReference) == 0 && c->child != null)
            {
                cJSON_Delete(c->child);
            }
            if ((c->type & cJSON_IsReference) == 0 && c->valuestring != null)
            {
                FreeHook(c->valuestring);
            }
            if (c->@string != null)
            {
                FreeHook(c->@string);
            }
            FreeHook(c);
            c = next;
        }
    }

    /// <summary>
    /// Parses a zero-terminated JSON text into a new tree, or returns null when the text is not
    /// JSON. The caller frees the tree with cJSON_Delete.
    /// </summary>
    internal static unsafe cJSON* cJSON_Parse(sbyte* value)
    {
        cJSON* c = cJSON_New_Item();
        if (c != null && ParseValue(c, SkipWhitespace(value)) == null)
        {
            cJSON_Delete(c);
            return null;
        }
        return c;
    }

    /// <summary>
    /// Parses the value at value into item and returns the first byte after it, or null.
    /// </summary>
    internal static unsafe sbyte* ParseValue(cJSON* item, sbyte* value)
    {
        if (value == null)
        {
            return null;
        }
        if (StartsWith(value, "null"))
        {
            item->type = cJSON_NULL;
            return value + 4;
        }
        if (StartsWith(value, "false"))
        {
            item->type = cJSON_False;
            return value + 5;
        }
        if (StartsWith(value, "true"))
        {
            item->type = cJSON_True;
            item->valueint = 1;
            return value + 4;
        }
        if (*value == '"')
        {
            return ParseString(item, value);
        }
        if (*value == '-' || (*value >= '0' && *value <= '9'))
        {
            return ParseNumber(item, value);
        }
        if (*value == '[')
        {
            return ParseArray(item, value);
        }
        if (*value == '{')
        {
            return ParseObject(item, value);
        }
        return null;
    }

    private static unsafe bool StartsWith(sbyte* text, string word)
    {
        for (int i = 0; i < word.Length; i++)
        {
            if (text[i] != word[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Parses the quoted string at str into item's valuestring, decoding its escapes (\uXXXX, with
    /// surrogate pairs, to UTF-8). The decoded text is never longer than the quoted one.
    /// </summary>
    internal static unsafe sbyte* ParseString(cJSON* item, sbyte* str)
    {
        sbyte* end = str + 1;
        while (*end != '"' && *end != 0)
        {
            if (*end == '\\' && end[1] != 0)
            {
                end++;
            }
            end++;
        }
        if (*end != '"')
        {
            return null;
        }

        sbyte* output = (sbyte*)MallocHook((uint)(end - str));
        if (output == null)
        {
            return null;
        }
        item->valuestring = output;
        item->type = cJSON_String;
        for (sbyte* p = str + 1; p < end; p++)
        {
            if (*p != '\\')
            {
                *output++ = *p;
                continue;
            }
            switch (*++p)
            {
                case (sbyte)'b': *output++ = (sbyte)'\b'; break;
                case (sbyte)'f': *output++ = (sbyte)'\f'; break;
                case (sbyte)'n': *output++ = (sbyte)'\n'; break;
                case (sbyte)'r': *output++ = (sbyte)'\r'; break;
                case (sbyte)'t': *output++ = (sbyte)'\t'; break;
                case (sbyte)'u':
                    int code = end - p > 4 ? ParseHex4(p + 1) : -1;
                    p += 4;
                    if (code >= 0xD800 && code <= 0xDBFF && end - p > 6 && p[1] == '\\' && p[2] == 'u')
                    {
                        int low = ParseHex4(p + 3);
                        if (low >= 0xDC00 && low <= 0xDFFF)
                        {
                            code = 0x10000 + ((code - 0xD800) << 10) + (low - 0xDC00);
                            p += 6;
                        }
                    }
                    if (code < 0)
                    {
                        *output = 0;
                        return null;
                    }
                    foreach (byte b in Encoding.UTF8.GetBytes(char.ConvertFromUtf32(code >= 0xD800 && code <= 0xDFFF ? 0xFFFD : code)))
                    {
                        *output++ = (sbyte)b;
                    }
                    break;
                default: *output++ = *p; break;
            }
        }
        *output = 0;
        return end + 1;
    }

    private static unsafe int ParseHex4(sbyte* p)
    {
        int code = 0;
        for (int i = 0; i < 4; i++)
        {
            int digit = "0123456789abcdef".IndexOf(char.ToLowerInvariant((char)p[i]));
            if (digit < 0)
            {
                return -1;
            }
            code = code * 16 + digit;
        }
        return code;
    }

    internal static unsafe sbyte* ParseArray(cJSON* item, sbyte* value)
    {
        item->type = cJSON_Array;
        value = SkipWhitespace(value + 1);
        if (*value == ']')
        {
            return value + 1;
        }
        cJSON* child = cJSON_New_Item();
        item->child = child;
        value = SkipWhitespace(ParseValue(child, value));
        while (value != null && *value == ',')
        {
            cJSON* next = cJSON_New_Item();
            LinkSiblingItems(child, next);
            child = next;
            value = SkipWhitespace(ParseValue(child, SkipWhitespace(value + 1)));
        }
        return value != null && *value == ']' ? value + 1 : null;
    }

    internal static unsafe sbyte* ParseObject(cJSON* item, sbyte* value)
    {
        item->type = cJSON_Object;
        value = SkipWhitespace(value + 1);
        if (*value == '}')
        {
            return value + 1;
        }
        cJSON* child = cJSON_New_Item();
        item->child = child;
        value = ParseMember(child, value);
        while (value != null && *value == ',')
        {
            cJSON* next = cJSON_New_Item();
            LinkSiblingItems(child, next);
            child = next;
            value = ParseMember(child, SkipWhitespace(value + 1));
        }
        return value != null && *value == '}' ? value + 1 : null;
    }

    /// <summary>
    /// Parses "key": value into item, the key going to item's string.
    /// </summary>
    private static unsafe sbyte* ParseMember(cJSON* item, sbyte* value)
    {
        if (*value != '"')
        {
            return null;
        }
        value = SkipWhitespace(ParseString(item, value));
        if (value == null || *value != ':')
        {
            return null;
        }
        item->@string = item->valuestring;
        item->valuestring = null;
        return SkipWhitespace(ParseValue(item, SkipWhitespace(value + 1)));
    }

    /// <summary>
    /// The item as JSON text in memory from MallocHook; formatted puts each object member on its
    /// own line, indented with tabs by depth.
    /// </summary>
    internal static unsafe sbyte* PrintValue(cJSON* item, int depth, int fmt)
    {
        var text = new MemoryStream();
        WriteValue(text, item, depth, fmt != 0);
        return ToNative(text);
    }

    private static unsafe void WriteValue(MemoryStream text, cJSON* item, int depth, bool fmt)
    {
        switch (item->type & 255)
        {
            case cJSON_NULL: Write(text, "null"); break;
            case cJSON_False: Write(text, "false"); break;
            case cJSON_True: Write(text, "true"); break;
            case cJSON_Number:
                double d = item->valuedouble;
                Write(text, d == item->valueint ? item->valueint.ToString() : d.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                break;
            case cJSON_String: WriteQuoted(text, item->valuestring); break;
            case cJSON_Array:
                Write(text, "[");
                for (cJSON* child = item->child; child != null; child = child->next)
                {
                    WriteValue(text, child, depth + 1, fmt);
                    if (child->next != null)
                    {
                        Write(text, fmt ? ", " : ",");
                    }
                }
                Write(text, "]");
                break;
            case cJSON_Object:
                Write(text, fmt ? "{\n" : "{");
                for (cJSON* child = item->child; child != null; child = child->next)
                {
                    Write(text, fmt ? new string('\t', depth + 1) : "");
                    WriteQuoted(text, child->@string);
                    Write(text, fmt ? ":\t" : ":");
                    WriteValue(text, child, depth + 1, fmt);
                    Write(text, child->next != null ? "," : "");
                    Write(text, fmt ? "\n" : "");
                }
                Write(text, fmt ? new string('\t', depth) + "}" : "}");
                break;
        }
    }

    private static void Write(MemoryStream text, string s)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(s);
        text.Write(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Writes str quoted, escaping quotes, backslashes and control characters; null is "".
    /// </summary>
    private static unsafe void WriteQuoted(MemoryStream text, sbyte* str)
    {
        text.WriteByte((byte)'"');
        for (sbyte* p = str; p != null && *p != 0; p++)
        {
            byte c = (byte)*p;
            int escape = "\"\\\b\f\n\r\t".IndexOf((char)c);
            if (escape >= 0)
            {
                Write(text, "\\" + "\"\\bfnrt"[escape]);
            }
            else if (c < 32)
            {
                Write(text, "\\u" + c.ToString("x4"));
            }
            else
            {
                text.WriteByte(c);
            }
        }
        text.WriteByte((byte)'"');
    }

    private static unsafe sbyte* ToNative(MemoryStream text)
    {
        text.WriteByte(0);
        sbyte* copy = (sbyte*)MallocHook((uint)text.Length);
        if (copy != null)
        {
            Marshal.Copy(text.GetBuffer(), 0, (System.IntPtr)copy, (int)text.Length);
        }
        return copy;
    }

    /// <summary>
    /// A quoted, escaped copy of str in memory from MallocHook.
    /// </summary>
    internal static unsafe sbyte* PrintQuotedString(sbyte* str)
    {
        var text = new MemoryStream();
        WriteQuoted(text, str);
        return ToNative(text);
    }

    /// <summary>
    /// A copy of str in memory from MallocHook.
    /// </summary>
    internal static unsafe sbyte* DuplicateString(sbyte* str)
    {
        uint length = strlen(str) + 1;
        sbyte* copy = (sbyte*)MallocHook(length);
        if (copy != null)
        {
            memcpy(copy, str, length);
        }
        return copy;
    }

    /// <summary>
    /// Unlinks the child at index which and returns it, or null when there is none.
    /// </summary>
    internal static unsafe cJSON* cJSON_DetachItemFromArray(cJSON* array, int which)
    {
        cJSON* c = array->child;
        while (c != null && which > 0)
        {
            c = c->next;
            which--;
        }
        if (c == null)
        {
            return null;
        }
        if (c->prev != null)
        {
            c->prev->next = c->next;
        }
        if (c->next != null)
        {
            c->next->prev = c->prev;
        }
        if (c == array->child)
        {
            array->child = c->next;
        }
        c->prev = c->next = null;
        return c;
    }

    /// <summary>
    /// Puts newitem in the place of the child at index which and deletes that child; nothing
    /// happens when there is none.
    /// </summary>
    internal static unsafe void cJSON_ReplaceItemInArray(cJSON* array, int which, cJSON* newitem)
    {
        cJSON* c = array->child;
        while (c != null && which > 0)
        {
            c = c->next;
            which--;
        }
        if (c == null)
        {
            return;
        }
        newitem->next = c->next;
        newitem->prev = c->prev;
        if (newitem->next != null)
        {
            newitem->next->prev = newitem;
        }
        if (c == array->child)
        {
            array->child = newitem;
        }
        else
        {
            newitem->prev->next = newitem;
        }
        c->next = c->prev = null;
        cJSON_Delete(c);
    }

    #endregion

    #region Device requests

    /// <summary>
    /// Asks the device for its versions and, when it answers, sets HWVER and FWVER. Returns
    /// getErrorResponse().
    /// </summary>
    internal static unsafe int getDeviceInfo()
    {
        SendRequest("{\"cmd\":\"deviceInfo\"}");
        getResponseData();
        if (getErrorResponse() == 0)
        {
            HWVER = GetReplyItem("hwver")->valueint;
            FWVER = GetReplyItem("fwver")->valueint;
        }
        return errorcode;
    }

    /// <summary>
    /// Asks the device to write its airspaces file to path: mode 0 the metadata only, mode 1 the
    /// whole file. The reply is read by getResponseData.
    /// </summary>
    internal static void sendAirspacesRead(string path, int mode)
    {
        SendRequest("{\"cmd\":\"airspacesRead\",\"path\":\"" + JsonPath(path) + "\",\"mode\":" + mode + "}");
    }

    /// <summary>
    /// Sends the binary airspaces file at path to the device. The reply is read by
    /// getResponseData.
    /// </summary>
    internal static void sendAirspacesWrite(string path)
    {
        SendRequest("{\"cmd\":\"airspacesWrite\",\"path\":\"" + JsonPath(path) + "\"}");
    }

    /// <summary>
    /// Sends the firmware file at path to the device. The reply is read by getResponseData.
    /// </summary>
    internal static void sendFirmwareWrite(string path)
    {
        SendRequest("{\"cmd\":\"firmwareWrite\",\"path\":\"" + JsonPath(path) + "\"}");
    }

    /// <summary>
    /// Opens the device pipe and writes one request; on failure the handle stays invalid and
    /// getResponseData finds no reply.
    /// </summary>
    private static unsafe void SendRequest(string request)
    {
        NativeHandleValue.Handle = OpenPipeHandle(lpszPipename);
        if (NativeHandleValue.Handle == INVALID_HANDLE_VALUE)
        {
            return;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(request);
        uint written;
        fixed (byte* p = bytes)
        {
            WriteFile(NativeHandleValue.Handle, p, (uint)bytes.Length, &written, null);
        }
    }

    /// <summary>
    /// The path for a JSON string, each backslash doubled by addBackslashes.
    /// </summary>
    private static unsafe string JsonPath(string path)
    {
        byte[] file = Encoding.UTF8.GetBytes(path + "\0");
        byte[] json = new byte[file.Length * 2];
        fixed (byte* f = file)
        fixed (byte* j = json)
        {
            addBackslashes((sbyte*)f, (sbyte*)j);
        }
        return Encoding.UTF8.GetString(json, 0, System.Array.IndexOf(json, (byte)0));
    }

    /// <summary>
    /// Reads the reply to the last request until the device closes the pipe, closes it and parses
    /// the reply into ParsedJsonRoot, which stays null when there was no reply or it is not JSON.
    /// </summary>
    internal static unsafe void getResponseData()
    {
        freeJson();
        ParsedJsonRoot = null;
        if (NativeHandleValue.Handle == INVALID_HANDLE_VALUE)
        {
            return;
        }
        var reply = new MemoryStream();
        byte[] chunk = new byte[4096];
        uint read;
        fixed (byte* p = chunk)
        {
            while (ReadFile(NativeHandleValue.Handle, p, (uint)chunk.Length, &read, null) != 0 && read > 0)
            {
                reply.Write(chunk, 0, (int)read);
            }
        }
        CloseHandle(NativeHandleValue.Handle);
        NativeHandleValue.Handle = INVALID_HANDLE_VALUE;
        reply.WriteByte(0);
        fixed (byte* text = reply.GetBuffer())
        {
            ParsedJsonRoot = cJSON_Parse((sbyte*)text);
        }
    }

    /// <summary>
    /// The error of the last reply: its "error" number, or -1 when there was no reply.
    /// </summary>
    internal static unsafe int getErrorResponse()
    {
        cJSON* error = ParsedJsonRoot == null ? null : GetReplyItem("error");
        errorcode = error == null ? -1 : error->valueint;
        return errorcode;
    }

    private static unsafe cJSON* GetReplyItem(string name)
    {
        fixed (byte* key = Encoding.ASCII.GetBytes(name + "\0"))
        {
            return cJSON_GetObjectItem(ParsedJsonRoot, (sbyte*)key);
        }
    }

    #endregion
}
