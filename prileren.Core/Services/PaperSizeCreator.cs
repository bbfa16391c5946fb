/*
 * Registers a custom paper form of a given size with a Windows printer through the spooler API,
 * replacing any form of the same name.
 */
using System;
using System.Runtime.InteropServices;

namespace prileren.Core.Services
{
    public static class PaperSizeCreator
    {
        /// <summary>
        /// Mirrors the Win32 FORM_INFO_1 layout; sizes and margins are in thousandths of a
        /// millimetre.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct FORM_INFO_1
        {
            public uint Flags;
            [MarshalAs(UnmanagedType.LPTStr)] 
            public string pName;
            public uint SizeWidth;
            public uint SizeHeight;
            public uint ImageableAreaLeft;
            public uint ImageableAreaTop;
            public uint ImageableAreaRight;
            public uint ImageableAreaBottom;
        }

        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool AddForm(IntPtr hPrinter, uint Level, ref FORM_INFO_1 pForm);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeleteForm(IntPtr hPrinter, string pFormName);

        /// <summary>
        /// Returns the AddForm result, or false when neither the named printer nor the fallback
        /// handle can be opened.
        /// </summary>
        public static bool Create(string printerName, string formName, double widthMm, double heightMm)
        {
            IntPtr hPrinter = IntPtr.Zero;
            PRINTER_DEFAULTS pd = new PRINTER_DEFAULTS { DesiredAccess = 0xF000C }; // Update + Manage

            if (!OpenPrinter(printerName, out hPrinter, ref pd))
            {
                // Fallback: пробуем открыть диспетчер
                pd.DesiredAccess = 0xF0001;
                // A null printer name opens the local print server instead of a specific printer.
                if (!OpenPrinter(null, out hPrinter, ref pd))
                    return false;
            }

            try
            {
                // The result is ignored, so a missing form is not an error; an existing one is
                // removed so AddForm can register the new size.
                DeleteForm(hPrinter, formName);
                // For example, 420 by 297 mm gives 420000 by 297000, and the imageable area covers
                // the whole sheet with no margins.
                FORM_INFO_1 fi = new FORM_INFO_1
                {
                    Flags = 0,
                    pName = formName,
                    SizeWidth = (uint)(widthMm * 1000.0),
                    SizeHeight = (uint)(heightMm * 1000.0),
                    ImageableAreaLeft = 0,
                    ImageableAreaTop = 0,
                    ImageableAreaRight = (uint)(widthMm * 1000.0),
                    ImageableAreaBottom = (uint)(heightMm * 1000.0)
                };

                return AddForm(hPrinter, 1, ref fi);
            }
            finally
            {
                // The handle is closed even when adding the form fails.
                ClosePrinter(hPrinter);
            }
        }
    }
}
