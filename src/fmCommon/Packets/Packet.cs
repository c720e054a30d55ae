using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace fmCommon
{
    /// <summary>
    /// One packet as it goes over the wire.
    ///
    /// Header, 16 bytes, little-endian:
    ///   0  int32  whole packet length, header included (at most 10240: the client's packet limit)
    ///   4  int16  PacketType
    ///   6  int16  flags: bit 0 set = the body is deflated (Decompress inflates it)
    ///   8  int32  Code (FmPacket.Code: clear code, shop product code)
    ///  12  int32  error code (FmPacket.ErrorCode as int; eErrorCode.SUCCESS = 0 = no error)
    /// Body: the packet object's public fields as UTF-8 JSON (Newtonsoft, enums as numbers).
    ///
    /// Server side: read a request with Parse&lt;T&gt;() or Deserialize; answer with the RS class
    /// (type = request type + 1), setting rs.Code for the clear code and rs.ErrorCode to refuse,
    /// then send new Packet(rs). Types whose class returns IsCompressed() true
    /// (Item_GetList_RS, the public broadcast notice, Maze_Pvp_RS with its replay) are deflated
    /// by new Packet(fp) itself; Parse and Deserialize inflate any compressed body.
    /// </summary>
    public class Packet
    {
        private const int HeaderSize = 16;
        private const short FlagCompressed = 1;

        /// <summary>
        /// Receives the error of a response parsed with Parse&lt;T&gt;() (no callback given).
        /// The client's PacketResponseHandler sets it.
        /// </summary>
        public static Action<eErrorCode> OnErrorResponse;

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        private byte[] buffer;

        private Packet()
        {
        }

        public Packet(FmPacket fp)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(fp, JsonSettings));
            short flags = 0;

            if (fp.IsCompressed())
            {
                body = Deflate(body);
                flags = FlagCompressed;
            }

            Build((short)fp.GetPacketType(), flags, fp.Code, (int)fp.ErrorCode, body);
        }

        public Packet(byte[] buf, int offset, int length)
        {
            buffer = new byte[length];
            Array.Copy(buf, offset, buffer, 0, length);
        }

        private void Build(short type, short flags, int code, int error, byte[] body)
        {
            buffer = new byte[HeaderSize + body.Length];
            Array.Copy(BitConverter.GetBytes(buffer.Length), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(type), 0, buffer, 4, 2);
            Array.Copy(BitConverter.GetBytes(flags), 0, buffer, 6, 2);
            Array.Copy(BitConverter.GetBytes(code), 0, buffer, 8, 4);
            Array.Copy(BitConverter.GetBytes(error), 0, buffer, 12, 4);
            Array.Copy(body, 0, buffer, HeaderSize, body.Length);
        }

        public byte[] GetBuffer()
        {
            return buffer;
        }

        public int GetPacketLen()
        {
            return buffer.GetPacketLen();
        }

        public PacketType GetPacketType()
        {
            return (PacketType)BitConverter.ToInt16(buffer, 4);
        }

        public int Code()
        {
            return BitConverter.ToInt32(buffer, 8);
        }

        internal int GetErrorCode()
        {
            return BitConverter.ToInt32(buffer, 12);
        }

        internal string GetBody()
        {
            return Encoding.UTF8.GetString(buffer, HeaderSize, GetPacketLen() - HeaderSize);
        }

        /// <summary>
        /// Returns the packet with its body inflated (the packet itself if it is not compressed).
        /// </summary>
        public Packet Decompress()
        {
            short flags = BitConverter.ToInt16(buffer, 6);

            if ((flags & FlagCompressed) == 0)
            {
                return this;
            }

            byte[] body;
            using (DeflateStream ds = new DeflateStream(new MemoryStream(buffer, HeaderSize, GetPacketLen() - HeaderSize), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                ds.CopyTo(ms);
                body = ms.ToArray();
            }

            Packet packet = new Packet();
            packet.Build(BitConverter.ToInt16(buffer, 4), (short)(flags & ~FlagCompressed), Code(), GetErrorCode(), body);
            return packet;
        }

        public T Parse<T>() where T : FmPacket, new()
        {
            return Parse<T>(null);
        }

        /// <summary>
        /// Returns the packet as T, or null on an error response; the error then goes to onError,
        /// or to OnErrorResponse when no callback is given.
        /// </summary>
        public T Parse<T>(Action<string, eErrorCode> onError) where T : FmPacket, new()
        {
            eErrorCode error = (eErrorCode)GetErrorCode();

            if (error != eErrorCode.SUCCESS)
            {
                if (onError != null)
                {
                    onError("eErrorCode." + error, error);
                }
                else if (OnErrorResponse != null)
                {
                    OnErrorResponse(error);
                }

                return null;
            }

            T packet = new T();
            packet.Deserialize(this);
            return packet;
        }

        private static byte[] Deflate(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress))
                {
                    ds.Write(data, 0, data.Length);
                }

                return ms.ToArray();
            }
        }
    }

    public static class PacketBufferExtensions
    {
        /// <summary>
        /// Whole length of the packet that starts at the front of a receive buffer.
        /// </summary>
        public static int GetPacketLen(this byte[] buffer)
        {
            return BitConverter.ToInt32(buffer, 0);
        }
    }
}
