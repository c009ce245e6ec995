/*
 * Frames commands for a serial-port device, sends them, collects the reply and builds file
 * listings from those replies. SetCommand wraps a command byte and its payload between SOH/GS/STX
 * and FF/CR/ETB. SendCommandToDeviceForReply writes that frame, then reads chunks into a list
 * until FindEndOfReply sees ETB or the shared Stopwatch passes the reply timeout, and strips the
 * header and trailer to return the text. GetFilesFromDevice sends one listing command through it
 * and filters the semicolon-separated names it gets back. The caller's Stopwatch is started here
 * and reset on timeout, on a found end marker and on an IOException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SerialPort.Net.Windows;
using Console.Core.USB;
using System.Diagnostics;
using System.IO;
using Console.Model;

namespace Console.Core.Sync.ComPort
{
    public static class ComPortHelp
    {
        /// <summary>
        /// Sends a command to the device has a reply and errors.
        /// </summary>
        /// <param name="_stream"></param>
        /// <param name="_timer"></param>
        /// <param name="task"></param>
        /// <param name="data"></param>
        /// <param name="strData"></param>
        /// <returns></returns>
        internal static bool SendCommandToDeviceForReply(WindowsSerialPortDevice _stream, Stopwatch _timer, byte task, string[] data, ref string strData)
        {
            // Any failure outside the read loop, such as a failing write, lands in the general
            // catch below and returns false with an empty strData; a disconnect leaves as
            // ConnectException instead.
            try
            {

                //send command to device....
                byte[] bCmd = SetCommand(task, data);
                _stream.Write(bCmd, bCmd.Length);

                //get reply from client...
                byte[] buff = new byte[ComPortDevice.RECEIVE_BUFFER_SIZE];
                Int32 totalLength = 0;
                Boolean eot = false;

                //build end-of-reply... 
                Int32 eor = -1;

                List<byte> replyList = new List<byte>();


                // The timeout is only tested at the top of each loop pass, so time spent inside
                // one Read call is not cut short here.
                _timer.Start();
                while (eot == false)
                {

                    //timeout?
                    if (_timer.ElapsedMilliseconds >= ComPortDevice.GET_REPLY_TIMEOUT_VALUE)
                    {
                        _timer.Reset();
                        break;
                    }

                    try
                    {
                        // Each chunk is appended before it is searched, so the list holds
                        // everything up to and including the chunk that contains ETB.
                        totalLength = (int)_stream.Read(buff);

                        if (totalLength > 0)
                        {
                            AddBytesToList(replyList, buff, totalLength);

                            //look for end of reply...
                            eor = FindEndOfReply(buff, totalLength);

                            if (eor >= 0)
                            {
                                eot = true;
                            }
                        }


                    }
                    catch (IOException ex)
                    {
                        Console.Model.Const.LogMessage(DateTime.Now.ToString() + " ComPortHelp SendCommandToDeviceForReply() ioexception " + ex.Message + "\n");
                        _timer.Reset();
                        eot = true;
                        System.Console.WriteLine(ex.Message);

                        // The IOException becomes a ConnectException so the ConnectException catch
                        // below handles it, rather than the general catch turning a disconnect
                        // into a plain false result.
                        throw new ConnectException("Device was disconnected!");
                    }

                }

                if (eor >= 0)
                {
                    _timer.Reset();

                    byte[] replyArray = replyList.ToArray();


                    // Skips the header bytes at the front and drops the trailer at the end: with a
                    // header length H and an end length E, a 20-byte reply yields 20 - H - E
                    // characters starting at index H.
                    strData = Encoding.ASCII.GetString(replyArray, ComPortDevice.COM_REPLY_HEADER_LENGTH, replyArray.Length - ComPortDevice.COM_REPLY_END_LENGTH - ComPortDevice.COM_REPLY_HEADER_LENGTH);

                    return true;
                }
                else
                {
                    // A timeout leaves eor at -1, so the call reports failure with empty text.
                    strData = "";
                    return false;
                }
            }
            catch(ConnectException ex)
            {
                Console.Model.Const.LogMessage(DateTime.Now.ToString() + " ComPortHelp SendCommandToDeviceForReply() connectexception " + ex.Message + "\n");
                // Logs, then throws a new ConnectException, so callers see the same disconnect
                // message whichever path raised it.
                throw new ConnectException("Device was disconnected!");
            }
            catch (Exception ex)
            {
                Console.Model.Const.LogMessage(DateTime.Now.ToString() + " ComPortHelp SendCommandToDeviceForReply() exception " + ex.Message + "\n");
                System.Console.WriteLine(ex.Message);
                strData = "";
                return false;
            }
        }

        private static void AddBytesToList(List<byte> replyList, byte[] buffer, Int32 bytesRead)
        {
            // Copies only the first bytesRead bytes, because the reused buffer may still hold
            // bytes from earlier, longer reads past that point.
            for(Int32 i = 0; i < bytesRead; i ++ )
            {
                replyList.Add(buffer[i]);
            }
        }


        /// <summary>
        /// Returns the index of the first ETB within the first totalLength bytes, or -1 when there
        /// is none or totalLength is zero or less.
        /// </summary>
        internal static Int32 FindEndOfReply(byte[] buff, Int32 totalLength)
        {
            Int32 eor = -1;

            for (Int32 count = 0; count < totalLength; count++)
            {
                //LOOK FOR THE END OF REPLY...
                if (buff[count] == ComPortDevice.COM_CMD_ETB)
                {
                    eor = count;
                    break;
                }

            }
            return eor;
        
        }

        /// <summary>
        /// Appends the ASCII bytes of log to a fixed log file, creating its directory and the file
        /// first when the file is missing; characters outside ASCII are written as '?'.
        /// </summary>
        public static void WriteLog(string log)
        {
            FileStream fs;

            if (File.Exists("C:\\Users\\Public\\Documents\\VALBERIO\\DCConsoleSync\\Logs\\ComPortLogs.txt"))
            {
                fs = new FileStream("C:\\Users\\Public\\Documents\\VALBERIO\\DCConsoleSync\\Logs\\ComPortLogs.txt", FileMode.Append);
            }
            else
            {
                if (!Directory.Exists("C:\\Users\\Public\\Documents\\VALBERIO\\DCConsoleSync\\Logs\\"))
                    Directory.CreateDirectory("C:\\Users\\Public\\Documents\\VALBERIO\\DCConsoleSync\\Logs\\");

                fs = File.Create("C:\\Users\\Public\\Documents\\VALBERIO\\DCConsoleSync\\Logs\\ComPortLogs.txt");
            }

            byte[] info = Encoding.ASCII.GetBytes(log);
            fs.Write(info, 0, info.Length);
            fs.Flush();
            fs.Close();
            fs = null;
        }

        #region Set Single and Multiple Commands...

        /// <summary>
        /// Example: command T with data {"A","B"} gives SOH T GS STX 'A' SEP 'B' FF CR ETB; a
        /// single item or an empty array gets no separator, and the closing ETB is the same marker
        /// FindEndOfReply looks for in replies.
        /// </summary>
        public static byte[] SetCommand(byte commandHex, string[] data)
        {
            //build command....
            List<byte> comCommands = new List<byte>();
            comCommands.Add(ComPortDevice.COM_CMD_SOH); //start of heading...
            comCommands.Add(commandHex); //command...
            comCommands.Add(ComPortDevice.COM_CMD_GS); // Group Separator..
            comCommands.Add(ComPortDevice.COM_CMD_STX); // start of text...
            for (int i = 0; i < data.Length; i++)
            {
                byte[] chr = Encoding.ASCII.GetBytes(data[i]);
                foreach (byte c in chr)
                {
                    comCommands.Add(c);
                }
                if (i != (data.Length - 1) && data.Length != 1)
                {
                    comCommands.Add(ComPortDevice.COM_CMD_VAR_SEPARATOR); // Variable separator (-) if more than 1 variable is added..
                }
            }
            comCommands.Add(ComPortDevice.COM_CMD_FF); //form feed..
            comCommands.Add(ComPortDevice.COM_CMD_CR); //carriage return..
            comCommands.Add(ComPortDevice.COM_CMD_ETB); // End of Transmission Block....

            return comCommands.ToArray();
        }


        
        /// <summary>
        /// Copies the byte payload as is, with no separators or encoding, between the same header
        /// and trailer as the string form.
        /// </summary>
        public static byte[] SetCommand(byte commandHex, byte[] data)
        {
            //build command....
            List<byte> comCommands = new List<byte>();
            comCommands.Add(ComPortDevice.COM_CMD_SOH); //start of heading...
            comCommands.Add(commandHex); //command...
            comCommands.Add(ComPortDevice.COM_CMD_GS); // Group Separator..
            comCommands.Add(ComPortDevice.COM_CMD_STX); // start of text...
            foreach (byte b in data)
            {
                comCommands.Add(b);
            }
            comCommands.Add(ComPortDevice.COM_CMD_FF); //form feed..
            comCommands.Add(ComPortDevice.COM_CMD_CR); //carriage return..
            comCommands.Add(ComPortDevice.COM_CMD_ETB); // End of Transmission Block....

            return comCommands.ToArray();
        }
        #endregion

        #region Miscellaneous...

        /// <summary>
        /// data[0] must be the directory to list; the '*' appended here is later replaced by each
        /// returned file name, while data itself is what gets sent to the device.
        /// </summary>
        public static List<string> GetFilesFromDevice(WindowsSerialPortDevice _stream, Stopwatch _timer, byte task, string[] data, string ext, Action ThrowIfCanceled )
        {
            string path = data[0];

            path += "*";
            List<string> list = new List<string>();
            _GetFilesFromDevice_(_stream, _timer, task, data, path, list, ext, ThrowIfCanceled);

            //so any errors will not cause a problem this will be detected later...
            ThrowIfCanceled();
            return list;
        }

        private static void _GetFilesFromDevice_(WindowsSerialPortDevice _stream, Stopwatch _timer, byte task, string[] data, string path, List<string> list, string ext, Action ThrowIfCanceled)
        {
            ThrowIfCanceled();

            string strData = null;
            // The bool result is ignored; a failed or timed-out call leaves strData empty, which
            // the check below treats like an error reply.
            SendCommandToDeviceForReply(_stream, _timer, task, data, ref strData);

            // Empty text and the device's replies for a missing directory, an error or an empty
            // directory all add no entries.
            if (strData != null && strData != "" && strData != ComPortDevice.COM_REPLY_DIR_DNE && strData != ComPortDevice.COM_REPLY_ERROR && strData != ComPortDevice.COM_REPLY_NO_FILES_IN_DIR)
            {
                //we now good data so split it into different parts..
                string[] tokens = strData.Split(';');
                
                //add to list...
                foreach (string s in tokens)
                {

                    if (ext != null)
                    {
                        // With an extension, only names ending in it are kept; without one, every
                        // name except .bak files is kept.
                        if (s.EndsWith(ext))  //Add file to list if match found...
                        {
                            // The substring from the last backslash keeps that backslash, so path
                            // D:\data* and token x\f.csv give D:\data\f.csv.
                            list.Add(path.Replace("*", s.Substring(s.LastIndexOf("\\"))));
                        }
                    }
                    else if (!s.EndsWith(".bak"))
                    {
                        list.Add(path.Replace("*", s.Substring(s.LastIndexOf("\\"))));
                    }
                    
                }
            }
        }


        #endregion


    }

}
