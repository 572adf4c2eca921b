/*
 * Launches a file through the Windows CE shell by calling ShellExecuteEx in coredll through
 * P/Invoke. Execute copies the file name as UTF-16 into a zero-filled native buffer from
 * LocalAlloc. It then fills the public lpExecInfo struct with only lpFile pointing at that buffer,
 * calls the shell and frees the buffer. lpExecInfo is a field that each Execute call overwrites.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalmeLio.TinyTwitter.Utils
{
    public class Shell
    {
        /// <summary>
        /// Flag for LocalAlloc that zero-fills the block, which supplies the string terminator in
        /// Execute.
        /// </summary>
        private const int LMEM_ZEROINIT = 0x40;

        public ShellExecuteInfo lpExecInfo;

        [DllImport("coredll.dll", EntryPoint = "LocalAlloc", SetLastError = true)]
        private static extern IntPtr LocalAlloc(int flags, int size);

        [DllImport("coredll", EntryPoint = "LocalFree")]
        private static extern void LocalFree(IntPtr ptr);

        [DllImport("coredll", EntryPoint = "ShellExecuteEx")]
        private static extern int ShellExecuteEx(ref ShellExecuteInfo lpExecInfo);

        [DllImport("CoreDll.dll", EntryPoint = "GetLastError")]
        private static extern int GetLastError();

        public Shell()
        {
            lpExecInfo = new ShellExecuteInfo();
        }

        public void Execute(string filename)
        {
            // Encoding.Unicode gives two bytes per character, so "a.txt" becomes 10 bytes and a
            // 12-byte buffer.
            byte[] fileBytes = Encoding.Unicode.GetBytes(filename);
            int length = fileBytes.Length;
            // two extra zeroed bytes terminate the unicode string
            IntPtr fileBuffer = LocalAlloc(LMEM_ZEROINIT, length + 2);
            Marshal.Copy(fileBytes, 0, fileBuffer, length);

            // 60 is the struct size: 15 four-byte fields, with IntPtr taken as 4 bytes on a 32-bit
            // device.
            lpExecInfo.cbSize = 60;
            lpExecInfo.dwHotKey = 0;
            lpExecInfo.fMask = 0;
            lpExecInfo.hIcon = IntPtr.Zero;
            lpExecInfo.hInstApp = IntPtr.Zero;
            lpExecInfo.hProcess = IntPtr.Zero;
            lpExecInfo.lpClass = IntPtr.Zero;
            lpExecInfo.lpDirectory = IntPtr.Zero;
            lpExecInfo.lpIDList = IntPtr.Zero;
            lpExecInfo.lpParameters = IntPtr.Zero;
            lpExecInfo.lpVerb = IntPtr.Zero;
            lpExecInfo.nShow = 0;
            lpExecInfo.lpFile = fileBuffer;

            // The result is ignored, and the buffer can only be freed after the call returns
            // because the shell reads lpFile during it.
            ShellExecuteEx(ref lpExecInfo);
            LocalFree(fileBuffer);
        }
    }

    public delegate void MethodCallInvoker(object[] o);

    /// <summary>
    /// Passed by ref to native code, so the field order and sizes must match the native
    /// SHELLEXECUTEINFO layout.
    /// </summary>
    public struct ShellExecuteInfo
    {
        public uint cbSize;
        public uint fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        public IntPtr lpFile;
        public IntPtr lpParameters;
        public IntPtr lpDirectory;
        public int nShow;
        public IntPtr hInstApp;
        public IntPtr lpIDList;
        public IntPtr lpClass;
        public IntPtr hkeyClass;
        public uint dwHotKey;
        public IntPtr hIcon;
        public IntPtr hProcess;
    }
}
