internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the whole run, so
    /// native pointers taken to them stay valid.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static NativeHandle NativeHandleValue;

    /// <summary>
    /// Starts as the imported CRT free; cJSON_InitHooks can replace it or reset it to free.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void*, void> FreeHook = &free;

    /// <summary>
    /// Starts as the imported CRT malloc; cJSON_InitHooks swaps it the same way as FreeHook.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<uint, void*> MallocHook = &malloc;

    /// <summary>
    /// freeJson passes this root to cJSON_Delete when it is non-null.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe cJSON* ParsedJsonRoot;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* NativeBuffer;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static ExceptionTextHolder LastExceptionText;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static LockHolder SharedLock;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static WideTextBuffer FirstWideText;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static WideTextBuffer SecondWideText;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static WideTextBuffer ThirdWideText;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe char* FirstWideTextPointer;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe char* SecondWideTextPointer;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe char* ThirdWideTextPointer;

    /// <summary>
    /// OpenPipeHandle has a parameter with the same name, which hides this static inside that
    /// method.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe char* lpszPipename;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int ResultCode;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static ExceptionTextHolder StatusText;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int HWVER;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int FWVER;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static double DDS;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int errorcode;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe sbyte* FileDir;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int kml_icg_type;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int flight;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int BGcounter;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static byte LogBookFolderSet = 0;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int GUIVER = 1060;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int StateValue = 0;

    /// <summary>
    /// The MSVCR100 imports use Cdecl to match the C runtime. SuppressUnmanagedCodeSecurity skips
    /// the per-call security stack walk.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "strncmp", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strncmp(sbyte* string1, sbyte* string2, uint count);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "free", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* memblock);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "malloc", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(uint size);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "tolower", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern int tolower(int c);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "vsprintf_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int vsprintf_s(sbyte* buffer, uint numberOfElements, sbyte* format, System.ArgIterator argptr);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "strcpy_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strcpy_s(sbyte* dest, uint destSize, sbyte* src);

    /// <summary>
    /// Win32 handles come back as raw void* rather than SafeHandle, so each one needs a matching
    /// CloseHandle.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "CreateFileW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* lpFileName, uint dwDesiredAccess, uint dwShareMode, _SECURITY_ATTRIBUTES* lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, void* hTemplateFile);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "CloseHandle", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* hObject);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "CreateProcessW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateProcessW(char* lpApplicationName, char* lpCommandLine, _SECURITY_ATTRIBUTES* lpProcessAttributes, _SECURITY_ATTRIBUTES* lpThreadAttributes, int bInheritHandles, uint dwCreationFlags, void* lpEnvironment, char* lpCurrentDirectory, _STARTUPINFOW* lpStartupInfo, _PROCESS_INFORMATION* lpProcessInformation);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "ReadFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ReadFile(void* hFile, void* lpBuffer, uint nNumberOfBytesToRead, uint* lpNumberOfBytesRead, _OVERLAPPED* lpOverlapped);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "WriteFile", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WriteFile(void* hFile, void* lpBuffer, uint nNumberOfBytesToWrite, uint* lpNumberOfBytesWritten, _OVERLAPPED* lpOverlapped);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint dwMilliseconds);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "wcscpy_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscpy_s(char* dest, uint destSize, char* src);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "wcscat_s", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcscat_s(char* dest, uint destSize, char* src);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "GetCurrentDirectoryW", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetCurrentDirectoryW(uint nBufferLength, char* lpBuffer);

    [System.Runtime.InteropServices.DllImport("KERNEL32.dll", EntryPoint = "WideCharToMultiByte", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "strlen", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint strlen(sbyte* str);

    /// <summary>
    /// memcpy is for regions that do not overlap; memmove at the end of the list is the one to use
    /// when they may overlap.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "memcpy", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memcpy(void* dest, void* src, uint count);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "strcmp", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int strcmp(sbyte* string1, sbyte* string2);

    [System.Runtime.InteropServices.DllImport("MSVCR100.dll", EntryPoint = "memmove", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* dest, void* src, uint count);

    /// <summary>
    /// Compares two zero-terminated strings case-insensitively through the CRT tolower. For "Abc"
    /// and "abd" the loop matches a and b, then returns 'c' minus 'd', which is -1.
    /// </summary>
    internal static unsafe int CompareIgnoreCase(sbyte* s1, sbyte* s2)
    {
        // Two null pointers count as equal (0). A null against a non-null string gives 1 whichever
        // side is null, so the result is not a true ordering in that case.
        if (s1 == null)
        {
            return s2 != null ? 1 : 0;
        }
        if (s2 == null)
        {
            return 1;
        }
        for (; tolower(*s1) == tolower(*s2); s1++, s2++)
        {
            // Reaching a terminator while the characters still match means both strings end here,
            // so they are equal.
            if (*s1 == 0)
            {
                return 0;
            }
        }
        return tolower(*(byte*)s1) - tolower(*(byte*)s2);
    }

    /// <summary>
    /// A null hooks argument restores the CRT malloc and free. Otherwise each hook falls back to
    /// the CRT on its own when its slot is null.
    /// </summary>
    internal static unsafe void cJSON_InitHooks(cJSON_Hooks* hooks)
    {
        if (hooks == null)
        {
            MallocHook = &malloc;
            FreeHook = &free;
        }
        else
        {
            delegate*<uint, void*> mallocFunction = *(delegate*<uint, void*>*)hooks;
            MallocHook = mallocFunction != null ? mallocFunction : &malloc;
            // The free hook is read 4 bytes past the start of the struct. That is the slot after
            // the malloc hook in a layout with 4-byte function pointers.
            delegate*<void*, void> freeFunction = *(delegate*<void*, void>*)((nint)hooks + 4);
            FreeHook = freeFunction != null ? freeFunction : &free;
        }
    }

    /// <summary>
    /// Parses a JSON number at num into item and returns the pointer just past it. For "-12.5e2":
    /// sign is -1, the digits build 125 with scale -1, exponent is 2, so the value is 10^(2-1) *
    /// -125 = -1250.
    /// </summary>
    internal static unsafe sbyte* ParseNumber(cJSON* item, sbyte* num)
    {
        sbyte digit;
        sbyte current;
        double value = 0;
        int exponent;
        double scale;
        sbyte exponentSignChar;
        int exponentSign;
        double sign = 1;
        scale = 0;
        exponent = 0;
        exponentSign = 1;
        if (*num == '-')
        {
            sign = -1;
            num++;
        }
        // A single leading zero is consumed, so "0.5" goes straight to the fraction branch.
        if (*num == '0')
        {
            num++;
        }
        digit = *num;
        if (digit >= '1' && digit <= '9')
        {
            do
            {
                value = digit - '0' + value * 10;
                num++;
                digit = *num;
            } while (digit >= '0' && digit <= '9');
        }
        // The fraction branch runs only if a digit follows the dot, so "1." stops at the dot and
        // returns a pointer to it.
        if (*num == '.' && num[1] >= '0' && num[1] <= '9')
        {
            num++;
            digit = *num;
            do
            {
                value = digit - '0' + value * 10;
                num++;
                // Each fractional digit lowers the power of ten by one, which undoes the
                // integer-style accumulation on the line above.
                scale = scale - 1;
                digit = *num;
            } while (digit >= '0' && digit <= '9');
        }
        current = *num;
        if (current == 'e' || current == 'E')
        {
            num++;
            exponentSignChar = *num;
            if (exponentSignChar == '+')
            {
                num++;
            }
            else if (exponentSignChar == '-')
            {
                exponentSign = -1;
                num++;
            }
            current = *num;
            if (current >= '0')
            {
                while (current <= '9')
                {
                    exponent = current + exponent * 10 - '0';
                    num++;
                    current = *num;
                    if (current < '0')
                    {
                        break;
                    }
                }
            }
        }
        // The mantissa is accumulated as an integer and scaled once at the end. The double goes to
        // valuedouble, a truncated int copy to valueint, and cJSON_Number to type.
        value = System.Math.Pow(10, exponentSign * exponent + scale) * (sign * value);
        item->valuedouble = value;
        item->valueint = (int)value;
        item->type = cJSON_Number;
        return num;
    }

    /// <summary>
    /// Formats the item's string value, not its key, through PrintQuotedString.
    /// </summary>
    internal static unsafe sbyte* GetItemValueString(cJSON* item)
    {
        return PrintQuotedString(item->valuestring);
    }

    /// <summary>
    /// Treats every byte from 1 to 32 as whitespace, not only space, tab and newlines, and stops at
    /// the terminating zero. A null pointer is returned unchanged.
    /// </summary>
    internal static unsafe sbyte* SkipWhitespace(sbyte* @in)
    {
        if (@in != null)
        {
            // The cast to byte stops bytes 128 to 255 from reading as negative. Without it they
            // would count as whitespace and be skipped.
            while (*@in != 0 && (byte)(*@in) <= 32u)
            {
                @in++;
                if (@in == null)
                {
                    break;
                }
            }
        }
        return @in;
    }

    internal static unsafe sbyte* cJSON_Print(cJSON* item)
    {
        // The two print entry points differ only in the last argument, 1 here and 0 in
        // cJSON_PrintUnformatted. Both start the second argument at 0.
        return PrintValue(item, 0, 1);
    }

    internal static unsafe sbyte* cJSON_PrintUnformatted(cJSON* item)
    {
        return PrintValue(item, 0, 0);
    }

    /// <summary>
    /// Counts by walking the next links from the first child, so the cost grows with
    /// the array length. An empty array gives 0.
    /// </summary>
    internal static unsafe int cJSON_GetArraySize(cJSON* array)
    {
        // The array pointer is dereferenced without a check, so callers must pass a non-null node.
        cJSON* child = array->child;
        int count = 0;
        while (child != null)
        {
            count++;
            child = child->next;
        }
        return count;
    }

    /// <summary>
    /// Zero-based lookup by walking next links. Index 2 of [a,b,c] yields c. An index past the end
    /// yields null, and a negative index yields the first child because the loop never runs.
    /// </summary>
    internal static unsafe cJSON* cJSON_GetArrayItem(cJSON* array, int item)
    {
        cJSON* child = array->child;
        while (child != null && item > 0)
        {
            item--;
            child = child->next;
        }
        return child;
    }

    /// <summary>
    /// Keys match case-insensitively, and the first match in list order wins when keys repeat.
    /// Children with a null key are skipped unless the searched key is also null.
    /// </summary>
    internal static unsafe cJSON* cJSON_GetObjectItem(cJSON* @object, sbyte* @string)
    {
        cJSON* child = @object->child;
        while (child != null && CompareIgnoreCase(child->@string, @string) != 0)
        {
            child = child->next;
        }
        return child;
    }

    /// <summary>
    /// Links prev to item in both directions; item's own next is left as it was.
    /// </summary>
    internal static unsafe void LinkSiblingItems(cJSON* prev, cJSON* item)
    {
        prev->next = item;
        item->prev = prev;
    }

    /// <summary>
    /// Appends at the tail, so the cost grows with the list length. An item added to an empty array
    /// becomes the child with its prev unchanged.
    /// </summary>
    internal static unsafe void cJSON_AddItemToArray(cJSON* array, cJSON* item)
    {
        cJSON* child = array->child;
        if (child == null)
        {
            array->child = item;
        }
        else
        {
            while (child->next != null)
            {
                child = child->next;
            }
            // Only item's prev is set, so anything already chained after item through its next
            // comes along into the array.
            child->next = item;
            item->prev = child;
        }
    }

    internal static unsafe void cJSON_DeleteItemFromArray(cJSON* array, int which)
    {
        // Detaches first so the siblings are relinked before the removed item goes to
        // cJSON_Delete.
        cJSON_Delete(cJSON_DetachItemFromArray(array, which));
    }

    /// <summary>
    /// Finds the position of the first case-insensitive key match, then detaches by that position.
    /// With no match it returns null and leaves the list untouched.
    /// </summary>
    internal static unsafe cJSON* cJSON_DetachItemFromObject(cJSON* @object, sbyte* @string)
    {
        int index = 0;
        cJSON* child = @object->child;
        while (child != null && CompareIgnoreCase(child->@string, @string) != 0)
        {
            index++;
            child = child->next;
        }
        if (child != null)
        {
            return cJSON_DetachItemFromArray(@object, index);
        }
        return null;
    }

    internal static unsafe void cJSON_DeleteItemFromObject(cJSON* @object, sbyte* @string)
    {
        cJSON_Delete(cJSON_DetachItemFromObject(@object, @string));
    }

    /// <summary>
    /// Matches keys the same way as cJSON_GetObjectItem and reuses the array replace by position.
    /// </summary>
    internal static unsafe void cJSON_ReplaceItemInObject(cJSON* @object, sbyte* @string, cJSON* newitem)
    {
        int index = 0;
        cJSON* child = @object->child;
        while (child != null && CompareIgnoreCase(child->@string, @string) != 0)
        {
            index++;
            child = child->next;
        }
        // If no key matches, newitem is not attached and its key is not set, so the caller still
        // owns it.
        if (child != null)
        {
            // The new item gets a copy of the key as passed in, not the stored one. Replacing
            // stored "Name" using "name" leaves the key spelled "name".
            newitem->@string = DuplicateString(@string);
            cJSON_ReplaceItemInArray(@object, index, newitem);
        }
    }

    /// <summary>
    /// Returns what GetCurrentDirectoryW returns: the count of characters written without the
    /// terminator, the required size including it when the buffer is too small, or 0 on failure.
    /// </summary>
    internal static unsafe uint GetCurrentDirectory(uint nBufferLength, char* lpBuffer)
    {
        return GetCurrentDirectoryW(nBufferLength, lpBuffer);
    }

    /// <summary>
    /// Copies a zero-terminated string and doubles every backslash, so C:\a becomes C:\\a. The
    /// destination must hold the source length plus one byte per backslash plus the terminator.
    /// </summary>
    internal static unsafe void addBackslashes(sbyte* fileptr, sbyte* jsonfileptr)
    {
        int copying = 1;
        do
        {
            *jsonfileptr = *fileptr;
            fileptr++;
            if (*jsonfileptr == '\\')
            {
                jsonfileptr++;
                *jsonfileptr = (sbyte)'\\';
            }
            // The terminator is copied before this test, so the output is always zero-terminated
            // when the loop ends.
            if (*jsonfileptr == 0)
            {
                copying = 0;
            }
            jsonfileptr++;
        } while (copying == 1);
    }

    internal static unsafe void freeJson()
    {
        if (ParsedJsonRoot != null)
        {
            cJSON_Delete(ParsedJsonRoot);
        }
    }

    /// <summary>
    /// Returns false without writing either output. Callers must not read errorCode or errorString
    /// after this call.
    /// </summary>
    internal static unsafe bool getExceptionData(int* errorCode, sbyte** errorString)
    {
        return false;
    }

    internal static unsafe void* OpenPipeHandle(char* lpszPipename)
    {
        // Opens an existing pipe or file with GENERIC_READ and GENERIC_WRITE access, no sharing
        // and OPEN_EXISTING. The pipe must already exist. On failure the call returns
        // INVALID_HANDLE_VALUE, not null.
        return CreateFileW(lpszPipename, 3221225472u, 0u, null, 3u, 0u, null);
    }

    internal static unsafe int CopyWideString(WideTextBuffer* _Dest, char* _Source)
    {
        // The destination is treated as 1024 wide characters. wcscpy_s returns 0 on success and an
        // error code when the source does not fit.
        return wcscpy_s((char*)_Dest, 1024u, _Source);
    }

    internal static unsafe int CopyNarrowString(NarrowTextBuffer* _Dest, sbyte* _Source)
    {
        // The same as CopyWideString, but the destination holds 256 bytes and the string is
        // narrow.
        return strcpy_s((sbyte*)_Dest, 256u, _Source);
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread, which the STAThread
    /// attribute gives it.
    /// </summary>
    [System.STAThread]
    internal static int Main(string[] args)
    {
        // Both settings must be applied before the first window is created, so they come before
        // Application.Run.
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        // Blocks running the message loop until Form1 closes; Main then returns 0 whatever
        // happened in the form.
        System.Windows.Forms.Application.Run(new Windows_C_Form.Form1());
        return 0;
    }
}
