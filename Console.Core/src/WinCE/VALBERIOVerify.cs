/*
 * Identifies which model of Windows CE handheld is connected by reading its registry, either
 * directly through RAPI or by sending registry-query commands over a serial link. Both overloads
 * follow the same decision tree. The Display driver DLL named under System\GDI\Drivers picks the
 * model, and for ddraw_mx28.dll the LCDType value and then the existence of the ZeroConfig driver
 * key narrow it further. Unrecognised values leave DeviceType.UNKNOWN, and exceptions are caught
 * rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Console.Common;
using Console.Core.Sync.ComPort;
using Console.Core.Sync.RAPI;
using Console.Core.USB;
using SerialPort.Net.Windows;

namespace Console.Core.WinCE
{
    internal static class VALBERIOVerify
    {
        internal const string BARCODE_REG_KEY = @"Drivers\VALBERIO\Barcode";

        /// <summary>
        /// A single hKey is reused for each key opened, and returnValue holds the status of the
        /// most recent open; that status decides whether hKey needs closing at the end.
        /// </summary>
        internal static DeviceType GetDeviceType()
        {
            uint hKey = 0u;
            DeviceType result = DeviceType.UNKNOWN;
            string sData = null;
            uint uData = 0u;
            // Starting non-zero means that a throw from the first open skips the final close of a
            // key that was never opened.
            uint returnValue = 1u;   // returnValue != 0, means error, fail opening

            try
            {
                returnValue = RapiDll.CeRegOpenKeyEx(RapiDll.HKEY_LOCAL_MACHINE, BARCODE_REG_KEY, 0, 0u, out hKey);

                // The barcode key is only probed for existence. If it is missing, no further
                // checks run and UNKNOWN is returned; otherwise it is closed at once so that hKey
                // can be reused.
                if (returnValue == RapiHelp.RAPI_SUCCESS)
                {
                    RapiDll.CeRegCloseKey(hKey);

                    returnValue = RapiDll.CeRegOpenKeyEx(RapiDll.HKEY_LOCAL_MACHINE,
                                    @"System\GDI\Drivers", 0, 0u, out hKey);

                    if (returnValue == RapiHelp.RAPI_SUCCESS && RapiHelp.GetRegValue(hKey, "Display", ref sData))
                    {
                        if (sData == "ddraw_mx28.dll")
                        {
                            if (RapiHelp.GetRegValue(hKey, "LCDType", ref uData))
                            {
                                // LCDType 1 selects Phoenix, 2 needs the ZeroConfig check, and any
                                // other value leaves UNKNOWN.
                                if (uData == 1)
                                {
                                    result = DeviceType.Phoenix;
                                }
                                else if (uData == 2)
                                {
                                    // Before close the opened key
                                    RapiDll.CeRegCloseKey(hKey);

                                    // Try to open the ZeroConfig key
                                    returnValue = RapiDll.CeRegOpenKeyEx(RapiDll.HKEY_LOCAL_MACHINE, @"Drivers\BuiltIn\ZeroConfig", 0, 0u, out hKey);

                                    // If the ZeroConfig key exists, this it is the TDX device
                                    if (returnValue == RapiHelp.RAPI_SUCCESS)
                                    {
                                        result = DeviceType.TDX20;
                                    }
                                    else
                                    {
                                        // Otherwise, this is assumed to be a LDX device
                                        result = DeviceType.LDX10;
                                    }
                                }
                            }
                        }
                        else if (sData == "kdt750_lcd.dll")
                        {
                            result = DeviceType.KDT900;
                        }
                        else if (sData == "ddi.dll")
                        {
                            result = DeviceType.KDT3;
                        }
                        else if (sData == "display.dll")
                        {
                            result = DeviceType.M7225;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the warning, the result found so far is returned, and the close below
                // still runs when the last open succeeded.
                VALBERIOMsgBox.ShowWarning(ex.Message);
            }

            // Closes whichever key was opened last: the GDI key, or the ZeroConfig key when it
            // exists. A failed ZeroConfig open leaves nothing to close, because the GDI key was
            // already closed above.
            if (returnValue == RapiHelp.RAPI_SUCCESS)
            {
                RapiDll.CeRegCloseKey(hKey);
            }

            return result;
        }

        /// <summary>
        /// Each registry read is a COM_CMD_GET_REG_VAL request carrying a key path and a value
        /// name, and recData is passed by ref to every request to receive the reply text.
        /// </summary>
        internal static DeviceType GetDeviceType(WindowsSerialPortDevice _stream, Stopwatch _timer)
        {
            DeviceType result = DeviceType.UNKNOWN;
            string recData = null;

            try
            {
                // Get type by LCD dll name.
                var command1 = new string[]
                {
                    @"System\GDI\Drivers",
                    "Display"
                };
                if (ComPortHelp.SendCommandToDeviceForReply(_stream, _timer, ComPortDevice.COM_CMD_GET_REG_VAL, command1, ref recData))
                {
                    // MX28 device, find the LCD type
                    if (recData == "ddraw_mx28.dll")
                    {
                        var command2 = new string[]
                        {
                            @"System\GDI\Drivers",
                            "LCDType"
                        };
                        if (ComPortHelp.SendCommandToDeviceForReply(_stream, _timer, ComPortDevice.COM_CMD_GET_REG_VAL, command2, ref recData))
                        {
                            // Replies arrive as text, so LCDType is compared with "1" and "2"
                            // rather than as a number.
                            if (recData.Equals("1"))
                            {
                                result = DeviceType.Phoenix;
                            }
                            else if (recData.Equals("2"))
                            {
                                var command3 = new string[]
                                {
                                    @"Drivers\BuiltIn\ZeroConfig"
                                };
                                // COM_CMD_GET_REG_EXISTS takes only a key path. A reply of "true"
                                // means the ZeroConfig key exists and gives TDX20; any other reply
                                // gives LDX10.
                                ComPortHelp.SendCommandToDeviceForReply(_stream, _timer, ComPortDevice.COM_CMD_GET_REG_EXISTS, command3, ref recData);
                                if (recData.Equals("true"))
                                {
                                    result = DeviceType.TDX20;
                                }
                                else
                                {
                                    result = DeviceType.LDX10;
                                }
                            }
                        }
                    }
                    else if (recData == "kdt750_lcd.dll")
                    {
                        result = DeviceType.KDT900;
                    }
                    else if (recData == "ddi.dll")
                    {
                        result = DeviceType.KDT3;
                    }
                    else if (recData == "display.dll")
                    {
                        result = DeviceType.M7225;
                    }
                }
            }
            catch (ConnectException)
            {
                return result;
            }
            catch (Exception)
            {
                return result;
            }
            return result;
        }
    }
}
