using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Aldedor.COM
{
    // https://docs.microsoft.com/en-us/windows/desktop/api/oaidl/ne-oaidl-hresult_example
    internal struct HRESULT
    {
        /// <summary>
        /// Any non-negative code counts as success, so S_FALSE (1) also passes a SUCCEEDED test;
        /// compare against S_OK when the difference matters.
        /// </summary>
        public const int S_OK = 0x00000000; // NOERROR
        public const int S_FALSE = 0x00000001;
        /// <summary>
        /// Failure codes have the high bit set and exceed int.MaxValue, so unchecked casts store
        /// them as negative ints; 0x80004005 becomes -2147467259.
        /// </summary>
        public const int E_PENDING = unchecked((int)0x8000000a);
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_ACCESSDENIED = unchecked((int)0x80070005);
        public const int E_HANDLE = unchecked((int)0x80070006);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int E_UNEXPECTED = unchecked((int)0x8000ffff);

    }

    // https://msdn.microsoft.com/en-us/library/Aa768867
    internal enum CommandId : int
    {
        //      values 0-999 are reserved for host UI
        //      values 1000-2301 are for object command id's
        //      values 4000-4999 are used for document command id's
        //      values 5000-5999 are used for browse mode command id's
        //      values 6000-6999 are used for form edit mode command id's
        //      values 7000-7999 are used for image edit mode command id's
        //      values 8000-9999 are used for general purpose dialogs
        //      values 10000-10999 are used for frame editing commands
        //      values 11000-11999 are used for internationalization commands (bidi/hangeul)
        //      values 12000-12999 are used for table dialogs and commands
        //      values 13000-13999 are used for major commands like Bold or Italic
        //      values 14000-14999 are used for macro commands
        //      values 15000-15999 are for menu extensions
        //      values 16000-16999 are for alternate property dialog commands

        IDM_NOACTIVATENORMALOLECONTROLS = 2332,
        /// <summary>
        /// These ids are passed as nCmdID to Exec, which takes a uint, so the int-based enum needs
        /// an explicit cast there.
        /// </summary>
        IDM_NOACTIVATEDESIGNTIMECONTROLS = 2333,
        IDM_NOACTIVATEJAVAAPPLETS = 2334,
        IDM_NOFIXUPURLSONPASTE = 2335,

    }

    // https://msdn.microsoft.com/en-us/library/4hs3z132
    [ComVisible(true), StructLayout(LayoutKind.Sequential)]
    internal struct OLECMD
    {
        /// <summary>
        /// Sequential layout: field order and 32-bit sizes must match the native OLECMD, command id
        /// first, then flags.
        /// </summary>
        private int cmdID;
        private int cmdf;

    }


    // https://docs.microsoft.com/en-us/windows/desktop/api/oleidl/ne-oleidl-tagoleexecopt
    // https://msdn.microsoft.com/en-us/library/6kzt29wk.aspx
    internal enum CommandOption : int
    {
        /// <summary>
        /// Passed as nCmdExecOpt to Exec after a cast to uint; DONTPROMPTUSER asks the command to
        /// run without showing any dialog.
        /// </summary>
        OLECMDEXECOPT_DODEFAULT = 0,
        OLECMDEXECOPT_PROMPTUSER = 1,
        OLECMDEXECOPT_DONTPROMPTUSER = 2,
        OLECMDEXECOPT_SHOWHELP = 3,         

    }

    namespace IOleCommandTarget
    {
        // https://msdn.microsoft.com/en-us/library/aa751977.aspx
        [ComImport, Guid("b722bccb-4e68-101b-a2bc-00aa00404770"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        ComVisible(true)]
        internal interface IOleCommandTarget
        {
            // Return Value https://msdn.microsoft.com/en-us/library/7e8x2tsb.aspx
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int QueryStatus
            (
                ref Guid pguidCmdGroup,                                     // 1  The GUID of the command group
                uint cCmds,                                                 // 2  The number of commands in the prgCmds array.
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
                [In, Out] OLECMD[] prgCmds,                                 // 3  An array of OLECMD structures that indicate the commands for which the caller needs status information

                ref IntPtr pCmdText                                         // 4  A pointer to an OLECMDTEXT structure in which to return name and/or status information of a single command.
            );

            // Return Value https://msdn.microsoft.com/en-us/library/jj536751.aspx
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Exec
            (
                ref Guid pguidCmdGroup,                                     // 1  The GUID of the command group in which we are trying to call the command.
                uint nCmdID,                                                // 2  The command ID
                uint nCmdExecOpt,                                           // 3  The execution option
                ref object pvaIn,                                           // 4  args for "in" parameter
                ref object pvaOut                                           // 5  args for "out" parameter
            );

        }
    }
 
}
