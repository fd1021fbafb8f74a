using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;

namespace ComposerSDK.Util
{
    /// <summary>
    /// 数据加工类
    /// </summary>
    class NetUtil
    {
        //XIOPort探测接近设备的间隔
        internal const short XIOPortScanningInterval = 20;

        internal static void Sleep()
        {
        }

        #region 获取常规ModbusData，原ReceiveModbusData

        /// <summary>
        /// Names, descriptions and units are sent to the displays as GB2312; byte counts below must
        /// use this same encoding.
        /// </summary>
        private static Encoding gb2312 = Encoding.GetEncoding("gb2312");

        /// <summary>
        /// Shared by all devices; wraps back to 1 at 30000 so it always fits a positive short.
        /// </summary>
        private static short TransactionIndex = 1;

        private static object transactionIndexSyncRoot = new object();

        /// <summary>
        /// 根据地址和发送数据，获取发送的完整数据
        /// </summary>
        /// <param name="address">地址</param>
        /// <param name="cmd">发送数据</param>
        /// <param name="transactionID">发送事务ID</param>
        /// <returns></returns>
        public static byte[] GetModbusData(int address, byte[] cmd, out short transactionID)
        {
            return GetModbusData(false, address, cmd, out transactionID);
        }

        /// <summary>
        /// 根据地址和发送数据，获取发送的完整数据
        /// </summary>
        /// <param name="useSerialPort">是否使用Serial Port</param>
        /// <param name="address">地址</param>
        /// <param name="cmd">发送数据</param>
        /// <param name="transactionID">发送事务ID</param>
        /// <returns></returns>
        public static byte[] GetModbusData(bool useSerialPort, int address, byte[] cmd, out short transactionID)
        {
            lock (transactionIndexSyncRoot)
            {
                if (TransactionIndex >= 30000)
                {
                    TransactionIndex = 1;
                }
                // The ID is taken under the lock, so two threads never get the same ID.
                transactionID = TransactionIndex++;
            }

            if (useSerialPort)
            {
                //使用Serial Port
                List<byte> data = new List<byte>(255);
                data.Add((byte)address);
                data.AddRange(cmd);
                //计算CRC和
                ushort CRCValue = ComposerSDK.Util.CRC.GetKey(data.ToArray());
                byte[] CRCbyte = BitConverter.GetBytes(CRCValue);
                data.AddRange(CRCbyte);
                return data.ToArray();
            }
            else
            {
                //使用Ethernet，此时若往0地址广播数据，需要Trace记录
                List<byte> data = new List<byte>(255);
                //transactionID
                data.AddRange(GetReversedBytes(transactionID));
                //协议标识
                data.AddRange(new byte[2]);
                //length
                data.AddRange(GetReversedBytes((short)(cmd.Length + 1)));
                //address
                data.Add(((byte)address));
                //cmd
                data.AddRange(cmd);

                //ModbusBroadcast
                if (address == 0)
                {
                    // Broadcasts to address 0 are appended to a file next to the program; any file
                    // error is ignored so the send goes on regardless.
                    try
                    {
                        //byte数组转string，每个byte以连字符为分隔符
                        string str = BitConverter.ToString(data.ToArray());
                        //注意此处值获取的操作路径
                        string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BroadcastModbusData.txt");
                        //在文件结尾处附加数据
                        System.IO.File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss "), Encoding.UTF8);
                        //在文件结尾处附加数据
                        System.IO.File.AppendAllText(path, str + Environment.NewLine, Encoding.UTF8);
                    }
                    catch
                    {

                    }
                }
                return data.ToArray();
            }

        }

        #endregion

        #region 900U显示命令

        /// <summary>
        /// 发送数据获取
        /// </summary>
        /// <param name="lastNumber"></param>
        /// <param name="number"></param>
        /// <param name="remainNumber"></param>
        /// <param name="lightflag"></param>
        /// <param name="soundflag"></param>
        /// <param name="contents"></param>
        /// <param name="quantities"></param>
        /// <returns></returns>
        public static byte[] Get900UDisplayCmdData(int lastNumber, int number, int remainNumber, byte lightflag, byte soundflag, string[] contents, short[] quantities)
        {
            //指令格式规则
            //--------------------
            //字节  内容 备注
            //--------------------
            //0     规做   保留   
            //1     UP Light + Light Interval
            //2     灯光方式
            //3     声音方式
            //4     亮灯态灭灯数
            //5     点亮数量 (指令用）
            //6     3 （指令）
            //7     亮灯方式 （指令）
            //8     Last number + Current Number  
            //9     剩余发送数
            //10    点亮灯1
            //11-12 显示数量1
            //13    点亮灯2
            //14-15 显示数量2
            //NOTE
            //如果只有一个，则Last Number = 1， Number = 1
            //如果有2个，则Last Number = 0， Number = 2

            byte[] tmp = new byte[16];
            tmp[0] = 0x10;
            tmp[1] = 0;              //RESERVED1
            tmp[2] = 0;             //BACKLIGHT
            tmp[3] = 0;             //RESERVED 0
            tmp[4] = 0;             //UPSEEPCODE
            tmp[5] = 10;            //seglen
            tmp[6] = 3;             //seg_subcmd
            tmp[7] = lightflag;     //Light Pattern
            // High nibble is the last-number value, low nibble the count in this frame; e.g. last
            // 1, count 1 gives 0x11, last 0, count 2 gives 0x02.
            tmp[8] = (byte)(lastNumber << 4 | number);
            tmp[9] = (byte)remainNumber;
            // Room is made for two entries only; a count above 2 writes past the 16-byte array.
            for (int i = 0; i < number; i++)
            {
                // The content string is parsed as hex; e.g. "0A" becomes 10. A bad hex string
                // throws FormatException.
                tmp[10 + 3 * i] = (byte)Convert.ToInt32(contents[i], 16);
                // Quantity goes out big-endian; e.g. 300 gives 0x01, 0x2C.
                byte[] Temp = GetReversedBytes(quantities[i]);   //反序处理数量
                tmp[11 + 3 * i] = Temp[0];
                tmp[12 + 3 * i] = Temp[1];
            }
            return tmp;
        }

        /// <summary>
        /// 发送数据获取
        /// </summary>
        /// <param name="lastNumber"></param>
        /// <param name="number"></param>
        /// <param name="remainNumber"></param>
        /// <param name="lightflag"></param>
        /// <param name="soundflag"></param>
        /// <param name="contents"></param>
        /// <param name="quantities"></param>
        /// <returns></returns>
        public static byte[] Get900UDisplayCmdData(int lastNumber, int number, int remainNumber, byte lightflag, byte soundflag, string[] contents, ushort[] quantities)
        {
            //指令格式规则
            //--------------------
            //字节  内容 备注
            //--------------------
            //0     规做   保留   
            //1     UP Light + Light Interval
            //2     灯光方式
            //3     声音方式
            //4     亮灯态灭灯数
            //5     点亮数量 (指令用）
            //6     3 （指令）
            //7     亮灯方式 （指令）
            //8     Last number + Current Number  
            //9     剩余发送数
            //10    点亮灯1
            //11-12 显示数量1
            //13    点亮灯2
            //14-15 显示数量2
            //NOTE
            //如果只有一个，则Last Number = 1， Number = 1
            //如果有2个，则Last Number = 0， Number = 2

            byte[] tmp = new byte[16];
            tmp[0] = 0x10;
            tmp[1] = 0;              //RESERVED1
            tmp[2] = 0;             //BACKLIGHT
            tmp[3] = 0;             //RESERVED 0
            tmp[4] = 0;             //UPSEEPCODE
            tmp[5] = 10;            //seglen
            tmp[6] = 3;             //seg_subcmd
            tmp[7] = lightflag;     //Light Pattern
            tmp[8] = (byte)(lastNumber << 4 | number);
            tmp[9] = (byte)remainNumber;
            for (int i = 0; i < number; i++)
            {
                tmp[10 + 3 * i] = (byte)Convert.ToInt32(contents[i], 16);
                byte[] Temp = GetReversedBytes(quantities[i]);   //反序处理数量
                tmp[11 + 3 * i] = Temp[0];
                tmp[12 + 3 * i] = Temp[1];
            }
            return tmp;
        }

        /// <summary>
        /// 发送数据获取
        /// </summary>
        /// <param name="lastNumber"></param>
        /// <param name="number"></param>
        /// <param name="remainNumber"></param>
        /// <param name="lightflag"></param>
        /// <param name="soundflag"></param>
        /// <param name="srcodes"></param>
        /// <param name="contents"></param>
        /// <param name="quantities"></param>
        /// <returns></returns>
        public static byte[] Get900UDisplayCmdData(int lastNumber, int number, int remainNumber, byte lightflag, byte soundflag, string[] srcodes, string[] contents, short[] quantities)
        {
            //指令格式规则
            //--------------------
            //字节  内容 备注
            //--------------------
            //0     规做   保留   
            //1     UP Light + Light Interval
            //2     灯光方式
            //3     声音方式
            //4     显示内容
            //5     显示长度
            //6     3 （指令）
            //7     亮灯方式 （指令）
            //8     Last number + Current Number  
            //9     剩余发送数
            //10    SrCode 长度,逐个发送   
            //?     点亮灯1
            //?-?+1 显示数量1
            //?+2   SrCode长度
            //?+3   点亮灯2
            //?+4
            //?+5      显示数量2
            //NOTE
            //如果只有一个，则Last Number = 1， Number = 1
            //如果有2个，则Last Number = 0， Number = 2
            //目前只处理 SrCode的情况

            int length = 16;
            //根据目前的数据内容，重新计算数据长度
            if (number == 1)
            {
                // e.g. a 4-char SrCode with one entry: 6 + (5 + 4 + 3) = 18 bytes.
                length = 6 + (5 + srcodes[0].Length + 3);
            }
            else
            {
                length = 6 + (5 + srcodes[0].Length + 3) + (srcodes[1].Length + 3);
            }
            //构建数组
            byte[] tmp = new byte[length];
            int k = 0;
            tmp[0] = 0x10;
            tmp[1] = 0;              //RESERVED1
            tmp[2] = 0;             //BACKLIGHT
            tmp[3] = 0;             //RESERVED 0
            tmp[4] = 1;             //UPSEEPCODE
            //Length of each data frame
            if (number == 1)
            {
                tmp[5] = (byte)(5 + srcodes[0].Length + 3);
            }
            else if (number == 2)
            {
                tmp[5] = (byte)(5 + srcodes[0].Length + 3 + srcodes[1].Length + 3);
            }
            tmp[6] = 3;             //3 
            tmp[7] = lightflag;     //Light Pattern
            tmp[8] = (byte)(lastNumber << 4 | number);
            //剩余发送数
            tmp[9] = (byte)remainNumber;
            //第一个产品SrCode长度 
            tmp[10] = (byte)srcodes[0].Length;
            k = 11;
            //第一个产品SrCode
            int m;
            for (m = 0; m < srcodes[0].Length; m++)
            {
                // Each char is cut to one byte, so only single-byte characters come through
                // intact.
                tmp[k + m] = (byte)srcodes[0][m];
            }
            k += srcodes[0].Length;
            //lighted area
            tmp[k] = (byte)Convert.ToInt32(contents[0], 16);
            //Quantity
            byte[] Temp = GetReversedBytes(quantities[0]);   //反序处理数量
            tmp[k + 1] = Temp[0];
            tmp[k + 2] = Temp[1];
            if (number == 1)
            {
                return tmp;
            }
            else
            {
                k += 3;
                //第2个产品SrCode
                int n;
                for (n = 0; n < srcodes[1].Length; n++)
                {
                    tmp[k + n] = (byte)srcodes[1][n];
                }
                k += srcodes[1].Length;
                //lighted area
                tmp[k] = (byte)Convert.ToInt32(contents[1], 16);
                //Quantity
                byte[] Temp1 = GetReversedBytes(quantities[1]);   //反序处理数量
                tmp[k + 1] = Temp1[0];
                tmp[k + 2] = Temp1[1];
                return tmp;
            }
        }

        /// <summary>
        /// 发送数据获取
        /// </summary>
        /// <param name="lastNumber"></param>
        /// <param name="number"></param>
        /// <param name="remainNumber"></param>
        /// <param name="lightflag"></param>
        /// <param name="soundflag"></param>
        /// <param name="srcodes"></param>
        /// <param name="contents"></param>
        /// <param name="quantities"></param>
        /// <returns></returns>
        public static byte[] Get900UDisplayCmdData(int lastNumber, int number, int remainNumber, byte lightflag, byte soundflag, string[] srcodes, string[] contents, ushort[] quantities)
        {
            //指令格式规则
            //--------------------
            //字节  内容 备注
            //--------------------
            //0     规做   保留   
            //1     UP Light + Light Interval
            //2     灯光方式
            //3     声音方式
            //4     显示内容
            //5     显示长度
            //6     3 （指令）
            //7     亮灯方式 （指令）
            //8     Last number + Current Number  
            //9     剩余发送数
            //10    点亮灯1
            //11-12 显示数量1
            //13    SrCode长度
            //13+1  SrCode
            //14    点亮灯2
            //15-16 显示数量2
            //NOTE
            //如果只有一个，则Last Number = 1， Number = 1
            //如果有2个，则Last Number = 0， Number = 2
            //目前只处理 SrCode的情况

            int length = 16;
            //根据目前的数据内容，重新计算数据长度
            if (number == 1)
            {
                length = 6 + (5 + srcodes[0].Length + 3);
            }
            else
            {
                length = 6 + (5 + srcodes[0].Length + 3) + (srcodes[1].Length + 3);
            }
            //构建数组
            byte[] tmp = new byte[length];
            int k = 0;
            tmp[0] = 0x10;
            tmp[1] = 0;              //RESERVED1
            tmp[2] = 0;             //BACKLIGHT
            tmp[3] = 0;             //RESERVED 0
            tmp[4] = 1;             //UPSEEPCODE
            //Length of each data frame
            if (number == 1)
            {
                tmp[5] = (byte)(5 + srcodes[0].Length + 3);
            }
            else if (number == 2)
            {
                tmp[5] = (byte)(5 + srcodes[0].Length + 3 + srcodes[1].Length + 3);
            }
            tmp[6] = 3;             //3 
            tmp[7] = lightflag;     //Light Pattern
            tmp[8] = (byte)(lastNumber << 4 | number);
            //剩余发送数
            tmp[9] = (byte)remainNumber;
            //第一个产品SrCode长度 
            tmp[10] = (byte)srcodes[0].Length;
            k = 11;
            //第一个产品SrCode
            int m;
            for (m = 0; m < srcodes[0].Length; m++)
            {
                tmp[k + m] = (byte)srcodes[0][m];
            }
            k += srcodes[0].Length;
            //lighted area
            tmp[k] = (byte)Convert.ToInt32(contents[0], 16);
            //Quantity
            byte[] Temp = GetReversedBytes(quantities[0]);   //反序处理数量
            tmp[k + 1] = Temp[0];
            tmp[k + 2] = Temp[1];
            if (number == 1)
            {
                return tmp;
            }
            else
            {
                k += 3;
                //第2个产品SrCode
                int n;
                for (n = 0; n < srcodes[1].Length; n++)
                {
                    tmp[k + n] = (byte)srcodes[1][n];
                }
                k += srcodes[1].Length;
                //lighted area
                tmp[k] = (byte)Convert.ToInt32(contents[1], 16);
                //Quantity
                byte[] Temp1 = GetReversedBytes(quantities[1]);   //反序处理数量
                tmp[k + 1] = Temp1[0];
                tmp[k + 2] = Temp1[1];
                return tmp;
            }
        }

        /// <summary>
        /// 发送数据获取
        /// </summary>
        /// <param name="lastNumber"></param>
        /// <param name="number"></param>
        /// <param name="remainNumber"></param>
        /// <param name="lightflag"></param>
        /// <param name="soundflag"></param>
        /// <param name="background">背光模式</param>
        /// <param name="names"></param>
        /// <param name="descriptions"></param>
        /// <param name="units"></param>
        /// <param name="directions"></param>
        /// <param name="contents"></param>
        /// <param name="quantities"></param>
        /// <param name="longSkuInfos"></param>
        /// <returns></returns>
        public static byte[] Get900UDisplayCmdData(int lastNumber, int number, int remainNumber, byte lightflag, byte soundflag, byte background, string[] names, string[] descriptions, string[] units, int[] directions, string[] contents, ushort[] quantities, string[] longSkuInfos)
        {
            //指令格式规则
            //----------------------------------------
            //字节          内容  备注
            //----------------------------------------
            //0     0x10    版本号0x10
            //1     0x00    bit0:依赖XIOPort指示灯
            //2     0x00    保留
            //3     灯光方式
            //4     Last number + Current Number  
            //5     剩余发送数
            //6     显示数据长度
            //7     0x03    亮灯数据指令
            //8     灯光方式
            //9     亮灯分区	
            //10    组装后品名数据长度
            //11-n  品名数据
            //n+1   描述长度
            //n+2   描述数据
            //n+3   单位数据
            //n+4   0x00    保留
            //n+5   0x00    保留
            //n+6   0x00    保留
            //n+7   零头数量
            //n+8   零头数量
            //n+9   零头数量
            //NOTE
            //如果只有一个，则Last Number = 1， Number = 1
            //如果有2个，则Last Number = 0， Number = 2

            // 计算数据长度
            int length = 0;
            if (number == 1)
            {
                // Each entry is name + 0 + description + 0 + 10 bytes (direction, unit, SKU, area,
                // quantity); e.g. a 4-byte name, 6-byte description: 11 + 4 + 1 + 6 + 1 + 10 = 33.
                length = 11 + (gb2312.GetByteCount(names[0]) + 1 + gb2312.GetByteCount(descriptions[0]) + 1 + 10);
            }
            else
            {
                length = 11 + (gb2312.GetByteCount(names[0]) + 1 + gb2312.GetByteCount(descriptions[0]) + 1 + 10) + (gb2312.GetByteCount(names[1]) + 1 + gb2312.GetByteCount(descriptions[1]) + 1 + 10);
            }

            //构建数据包
            byte[] tmp = new byte[length];
            int k = 0;
            tmp[0] = 0x10;
            tmp[1] = 0x00;
            tmp[2] = background;
            tmp[3] = 0;
            tmp[4] = 1;
            //Length of each data frame
            tmp[5] = (byte)(length - 6);
            tmp[6] = 3;
            tmp[7] = lightflag;
            tmp[8] = (byte)(lastNumber << 4 | number);
            tmp[9] = (byte)remainNumber;
            //第一个数据内容长度
            tmp[10] = (byte)(gb2312.GetByteCount(names[0]) + 1 + gb2312.GetByteCount(descriptions[0]) + 1 + 1 + 2 + 4);
            //第一个产品数据
            k = 11;
            byte[] nameBytes = gb2312.GetBytes(names[0]);
            byte[] descriptionBytes = gb2312.GetBytes(descriptions[0]);
            byte direction = (byte)directions[0];
            // The unit and the SKU fill fixed fields of 2 and 4 bytes, which the lengths above
            // count on: longer text is cut, shorter text is padded with spaces.
            byte[] unitsBytes = GetFieldBytes(gb2312, units[0], 2);
            byte[] longSkuBytes = GetFieldBytes(Encoding.ASCII, longSkuInfos[0], 4);

            foreach (var nameByte in nameBytes)
            {
                tmp[k++] = nameByte;
            }
            tmp[k++] = 0;
            foreach (var descriptionByte in descriptionBytes)
            {
                tmp[k++] = descriptionByte;
            }
            tmp[k++] = 0;
            tmp[k++] = direction;
            foreach (var unitByte in unitsBytes)
            {
                tmp[k++] = unitByte;
            }
            foreach (var skuByte in longSkuBytes)
            {
                tmp[k++] = skuByte;
            }
            //lighted area
            tmp[k++] = (byte)Convert.ToInt32(contents[0], 16);
            //Quantity
            byte[] Temp = GetReversedBytes(quantities[0]);
            tmp[k++] = Temp[0];
            tmp[k++] = Temp[1];

            if (number == 1)
            {
                return tmp;
            }
            else
            {
                //第二个产品发送数据
                nameBytes = gb2312.GetBytes(names[1]);
                descriptionBytes = gb2312.GetBytes(descriptions[1]);
                direction = (byte)directions[1];
                unitsBytes = GetFieldBytes(gb2312, units[1], 2);
                longSkuBytes = GetFieldBytes(Encoding.ASCII, longSkuInfos[1], 4);

                foreach (var nameByte in nameBytes)
                {
                    tmp[k++] = nameByte;
                }
                tmp[k++] = 0;
                foreach (var descriptionByte in descriptionBytes)
                {
                    tmp[k++] = descriptionByte;
                }
                tmp[k++] = 0;
                tmp[k++] = direction;
                foreach (var unitByte in unitsBytes)
                {
                    tmp[k++] = unitByte;
                }
                foreach (var skuByte in longSkuBytes)
                {
                    tmp[k++] = skuByte;
                }
                //lighted area
                tmp[k++] = (byte)Convert.ToInt32(contents[1], 16);
                //Quantity
                byte[] Temp1 = GetReversedBytes(quantities[1]);
                tmp[k++] = Temp1[0];
                tmp[k++] = Temp1[1];
                return tmp;
            }
        }
        #endregion

        #region 其他工具类
        /// <summary>
        /// The text's bytes in a fixed field of width bytes: cut to width, or padded with spaces.
        /// </summary>
        public static byte[] GetFieldBytes(Encoding encoding, string text, int width)
        {
            byte[] tField = Enumerable.Repeat((byte)' ', width).ToArray();
            byte[] tBytes = encoding.GetBytes(text);
            Array.Copy(tBytes, tField, Math.Min(width, tBytes.Length));
            return tField;
        }

        /// <summary>
        /// 反序处理数量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] GetReversedBytes(ushort value)
        {
            // Reverses the BitConverter output, so it gives big-endian on little-endian hosts;
            // e.g. 0x1234 gives 0x12, 0x34.
            byte[] Bytes = BitConverter.GetBytes(value);
            Array.Reverse(Bytes);
            return Bytes;
        }

        /// <summary>
        /// 反序处理数量
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] GetReversedBytes(short value)
        {
            byte[] Bytes = BitConverter.GetBytes(value);
            Array.Reverse(Bytes);
            return Bytes;
        }
        #endregion

        #region 接收数据

        /// <summary>
        /// 从socket获取指定长度的数据
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] ReceiveData(Socket socket, int length)
        {
            byte[] result = new byte[length];
            //接收到的数据
            for (int totalReceived = 0, receiveSize = length; totalReceived < length; receiveSize = length - totalReceived)
            {
                //同步接收数据
                int received = socket.Receive(result, totalReceived, receiveSize, SocketFlags.None);
                // A zero read means the peer closed the connection; it is raised as
                // ConnectionReset.
                if (received <= 0)
                {
                    //对端已关闭连接
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                totalReceived += received;

            }
            return result;
        }

        /// <summary>
        /// 从socket获取数据
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="sendTransationID"></param>
        /// <returns></returns>
        public static byte[] Receive2End(Socket socket, short sendTransationID)
        {
            //从socket中读取6个字节
            byte[] result = ReceiveData(socket, 6);
            //分解返回数据到List中
            byte[] idByte = new byte[] { result[1], result[0] };
            short returnTransationID = BitConverter.ToInt16(idByte, 0);
            //判断接收TransationID和发送TransationID是否一致
            if (returnTransationID != sendTransationID)
            {
                throw new Exception("CMD received data error");
            }
            // Bytes 4–5 of the header give the remaining length (unit byte + PDU), read
            // big-endian.
            int length = result[4] << 8 | result[5];
            //从socket中读取data剩余的结尾数据
            result = ReceiveData(socket, length);

            return result;
        }

        /// <summary>
        /// 清除socket内部的buffer
        /// </summary>
        /// <param name="socket"></param>
        public static void ClearSocket(Socket socket)
        {
            //循环读取，清除内部数据
            int INNER_BUFFERSIZE = 2000;
            //接收数据剩余尺寸
            byte[] data = new byte[INNER_BUFFERSIZE];
            //已经接收到的数据
            int totalReceived = 0;
            int receiveSize = INNER_BUFFERSIZE;
            // Drains only what has already arrived, so stale replies do not mismatch the next
            // transaction ID; it never blocks waiting for data.
            while (socket.Available > 0)
            {
                if (receiveSize > socket.Available)
                {
                    receiveSize = socket.Available;
                }

                //同步接收数据
                totalReceived += socket.Receive(data, 0, receiveSize, SocketFlags.None);
            }
        }
        #endregion

        #region 通信数据Trace
        /// <summary>
        /// 将接口数据打印到日志中
        /// </summary>
        /// <param name="data"></param>
        public static void Trace(string data)
        {
        }
        /// <summary>
        /// 将接口数据打印到日志中
        /// </summary>
        /// <param name="data"></param>
        public static void TraceSend(System.Net.Sockets.Socket socket, byte[] data)
        {
        }

        /// <summary>
        /// 将接收数据打印到日志中
        /// </summary>
        /// <param name="data"></param>
        public static void TraceReceive(System.Net.Sockets.Socket socket, byte[] data)
        {
        }
        #endregion

    }
}
