/*
 * An exception for reader status codes. The constructor appends the Chinese text for the code to
 * the caller's message and keeps the number in Code. faultCodeToMessage maps known status values
 * to texts, and every other value gives the unknown-error text.
 */
using System;

namespace BraneRio
{
    public class ReaderCodeException : ReaderException
    {
        
        /// <summary>
        /// 错误信息码
        /// </summary>
        private int _code;

        /// <summary>
        /// Code can be changed after construction, but Message was built once in the constructor
        /// and does not follow the change.
        /// </summary>
        public int Code {
            get { return _code; }
            set { _code = value; }
        }


        /// <summary>
        /// 错误信息码构造函数
        /// </summary>
        /// <param name="code"></param>
        public ReaderCodeException(string message, int code)
            : base(message + faultCodeToMessage(code))
        {
            // The base call has already fixed the message with no separator added, e.g. "Write
            // failed: " with code 0x05 yields "Write failed: " directly followed by the
            // access-password text.
            _code = code;
        }


        /// <summary>
        /// 用来根据错误码返回错误信息
        /// </summary>
        /// <param name="status">错误信息码字节</param>
        /// <returns>错误信息</returns>
        static String faultCodeToMessage(int status)
        {
            string msg;
            // The full int is compared and is not masked to a byte, so values such as 0x105 or -1
            // fall through to default.
            switch (status)
            {
                // The listed codes are 0x04, 0x05, 0x09 to 0x0E, 0x10 to 0x17 and 0xF8 to 0xFF.
                // Each has exactly one text.
                case 0x04:
                    msg = "读写器存储已满";
                    break;
                case 0x05:
                    msg = "访问密码错误";
                    break;
                case 0x09:
                    msg = "销毁标签失败";
                    break;
                case 0x0A:
                    msg = "销毁密码不能全为0";
                    break;
                case 0x0B:
                    msg = "电子标签不支持此命令";
                    break;
                case 0x0C:
                    msg = "对该命令访问密码不能全为0";
                    break;
                case 0x0D:
                    msg = "电子标签已经被设置读保护";
                    break;
                case 0x0E:
                    msg = "电子标签没有被设置读保护，不需要解锁";
                    break;
                case 0x10:
                    msg = "有字节空间被锁定，写入失败";
                    break;
                case 0x11:
                    msg = "不能锁定";
                    break;
                case 0x12:
                    msg = "已经锁定，不能再次锁定";
                    break;
                case 0x13:
                    msg = "参数保存失败";
                    break;
                case 0x14:
                    msg = "无法调整";
                    break;
                case 0x15:
                    msg = "询查时间结束前返回";
                    break;
                case 0x16:
                    msg = "指定的询查时间溢出";
                    break;
                case 0x17:
                    msg = "本条消息之后还有消息";
                    break;
                case 0xF8:
                    msg = "检测天线错误";
                    break;
                case 0xF9:
                    msg = "命令执行错误";
                    break;
                case 0xFA:
                    msg = "有电子标签，但通讯不畅，操作失败";
                    break;
                case 0xFB:
                    msg = "无电子标签可操作";
                    break;
                case 0xFC:
                    msg = "电子标签返回错误代码";
                    break;
                case 0xFD:
                    msg = "命令长度错误";
                    break;
                case 0xFE:
                    msg = "不合法的命令";
                    break;
                case 0xFF:
                    msg = "参数错误";
                    break;
                // Unlisted values reach this branch, such as 0x00 to 0x03, 0x06 to 0x08, 0x0F and
                // 0x18 to 0xF7.
                default:
                    msg = "未知错误";
                    break;
            }
            return msg;
        }
    }
}
