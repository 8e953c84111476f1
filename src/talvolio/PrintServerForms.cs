/*
 * Lists the paper forms defined on the local print server through the Windows spooler API, keeping
 * only those whose Flags are zero, which Win32 defines as user forms. EnumForms is called twice:
 * first with no buffer to learn the needed size, then with a buffer of that size to get the
 * records.
 */
using System;
using System.Runtime.InteropServices;

namespace talvolio
{
    class PrintServerForms
    {
        private class NativeMethods
        {
            [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern int OpenPrinter(
                       IntPtr pPrinterName,
                       out IntPtr phPrinter,
                       IntPtr pDefault);

            [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern int EnumForms(
                        IntPtr hPrinter,
                        UInt32 Level,
                        IntPtr pFormEnum,
                        UInt32 cbBuf,
                        ref UInt32 pcbNeeded,
                        ref UInt32 pcReturned);

            [DllImport("winspool.drv", SetLastError = true)]
            public static extern int ClosePrinter(IntPtr hPrinter);
        }
        public static FORM_INFO_1[] GetUserForms()
        {
            IntPtr printerHandle = new IntPtr(0);
            uint dwNeeded = 0;
            uint dwReturned = 0;

            // A null printer name makes OpenPrinter open the local print server, so the forms
            // returned belong to the server, not to one printer.
            NativeMethods.OpenPrinter(IntPtr.Zero, out printerHandle, IntPtr.Zero);
            NativeMethods.EnumForms(printerHandle, 1, IntPtr.Zero, 0, ref dwNeeded, ref dwReturned);

            IntPtr buffer = Marshal.AllocHGlobal((int)dwNeeded);
            IntPtr record = buffer;
            NativeMethods.EnumForms(printerHandle, 1, record, dwNeeded, ref dwNeeded, ref dwReturned);
            FORM_INFO_1[] formInfo1 = new FORM_INFO_1[dwReturned];
            int i = 0;
            // j walks the records in the buffer while i marks the next slot to keep, so a record
            // with nonzero Flags is overwritten by the next one read. Example: flags 1, 0, 0 end
            // with i = 2 and the two user forms in slots 0 and 1.
            for (int j = 0; j < dwReturned; j++)
            {
                formInfo1[i] = (FORM_INFO_1)Marshal.PtrToStructure(record, typeof(FORM_INFO_1));
                if (formInfo1[i].Flags == 0)
                {
                    i++;
                }
                // Moves ahead by the marshalled size of one FORM_INFO_1 to reach the next record
                // in the buffer.
                record = new IntPtr(record.ToInt64() + Marshal.SizeOf(formInfo1[j]));
            }
            // Trims the array to the kept records, dropping the stale slots at the end.
            if (i != dwReturned)
            {
                Array.Resize<FORM_INFO_1>(ref formInfo1, i);
            }
            // The records are copied out (names included), so the buffer and the server handle go.
            Marshal.FreeHGlobal(buffer);
            NativeMethods.ClosePrinter(printerHandle);
            return formInfo1;
        }
    }
}
