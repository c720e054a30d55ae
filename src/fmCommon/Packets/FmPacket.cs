using System;
using Newtonsoft.Json;

namespace fmCommon
{
    /// <summary>
    /// Called with every packet received in answer to a request (or pushed as a notice).
    /// </summary>
    public delegate void OnPacket(Packet packet);

    /// <summary>
    /// Base of every packet class. The public fields of the class travel as the JSON body;
    /// Code and ErrorCode travel in the header (see Packet).
    /// </summary>
    public abstract class FmPacket : IDisposable
    {
        /// <summary>
        /// Int code carried in the header: the clear code of a battle, the shop product code.
        /// </summary>
        [JsonIgnore]
        public int Code { get; set; }

        /// <summary>
        /// Set by the server on a response to report a failure; SUCCESS (the default) means none.
        /// </summary>
        [JsonIgnore]
        public eErrorCode ErrorCode { get; set; }

        public abstract PacketType GetPacketType();

        /// <summary>
        /// True for the types whose body is sent compressed (the receiver calls Packet.Decompress).
        /// </summary>
        public virtual bool IsCompressed()
        {
            return false;
        }

        /// <summary>
        /// Fills this object from the packet's header and body (a compressed body is inflated first).
        /// </summary>
        public void Deserialize(Packet packet)
        {
            Code = packet.Code();
            ErrorCode = (eErrorCode)packet.GetErrorCode();
            JsonConvert.PopulateObject(packet.Decompress().GetBody(), this, Packet.JsonSettings);
        }

        public void Dispose()
        {
        }
    }
}
