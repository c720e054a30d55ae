// fmCommon's packet layer: framing, request/response types, compressed bodies, error responses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Xunit;
using fmCommon;

/// <summary>
/// Drives fmCommon's Packet type directly with byte arrays, with no server or client running.
/// </summary>
public class PacketTests
{
	// The client's receive loop (NetworkBehaviour.OnReceived): cut whole packets from the buffer front.
	static List<Packet> Receive(params byte[][] chunks)
	{
		// Unconsumed bytes plus each chunk must fit in these 10240 bytes.
		byte[] buf = new byte[10240];
		int n = 0;
		List<Packet> got = new List<Packet>();
		foreach (byte[] chunk in chunks)
		{
			Array.Copy(chunk, 0, buf, n, chunk.Length);
			n += chunk.Length;
			// At least 8 bytes must be buffered before the length is read; a packet longer than n
			// waits for the next chunk.
			while (n >= 8 && buf.GetPacketLen() <= n)
			{
				int len = buf.GetPacketLen();
				got.Add(new Packet(buf, 0, len));
				n -= len;
				// Leftover bytes move to the front, so the next length is read again at offset 0.
				Array.Copy(buf, len, buf, 0, n);
			}
		}
		// Every byte must have gone into a whole packet, with no partial packet left over.
		Assert.Equal(0, n);
		return got;
	}

	static byte[] Wire(FmPacket fp)
	{
		return new Packet(fp).GetBuffer();
	}

	[Fact]
	public void Framing_SeveralInOneChunk_AndSplitAnywhere()
	{
		byte[] data = Wire(new PT_CG_Lord_SetStat_RQ() { m_nAtkPoint = 1, m_nDefPoint = 2, m_nHpPoint = 3 })
			.Concat(Wire(new PT_CG_Explore_Clear_RQ() { Code = 4321 }))
			.Concat(Wire(new PT_CG_Item_Equip_RQ() { m_nSlot = 7 })).ToArray();
		// Tries every split point, including an empty first or second chunk and cuts inside a
		// header.
		for (int cut = 0; cut <= data.Length; ++cut)
		{
			List<Packet> got = Receive(data.Take(cut).ToArray(), data.Skip(cut).ToArray());
			Assert.Equal(new[] { PacketType.PT_CG_LORD_SETSTAT_RQ, PacketType.PT_CG_EXPLORE_CLEAR_RQ, PacketType.PT_CG_ITEM_EQUIP_RQ },
				got.Select(p => p.GetPacketType()).ToArray());
			PT_CG_Lord_SetStat_RQ stat = got[0].Parse<PT_CG_Lord_SetStat_RQ>();
			Assert.Equal(new[] { 1, 2, 3 }, new[] { stat.m_nAtkPoint, stat.m_nDefPoint, stat.m_nHpPoint });
			Assert.Equal(4321, got[1].Code());
			Assert.Equal(7, got[2].Parse<PT_CG_Item_Equip_RQ>().m_nSlot);
		}
	}

	static FmPacket Make(Type t)
	{
		return (FmPacket)Activator.CreateInstance(t);
	}

	// The dispatcher waits for request type + 1: each class has its own type, each RS type follows
	// its RQ, and only the daily counting request goes unanswered.
	[Fact]
	public void EveryResponseTypeIsItsRequestPlusOne()
	{
		Type[] types = typeof(Packet).Assembly.GetTypes();
		List<string> unpaired = new List<string>();
		foreach (Type rq in types.Where(t => t.Name.StartsWith("PT_") && t.Name.EndsWith("_RQ")))
		{
			PacketType type = Make(rq).GetPacketType();
			Assert.Equal(rq.Name.ToUpperInvariant(), type.ToString());
			// The response name is the request name with RQ replaced by RS, e.g.
			// PT_CG_Item_Equip_RQ gives PT_CG_Item_Equip_RS.
			Type rs = types.FirstOrDefault(t => t.Name == rq.Name.Substring(0, rq.Name.Length - 2) + "RS");
			if (rs == null)
			{
				unpaired.Add(rq.Name);
				continue;
			}
			Assert.Equal(rs.Name.ToUpperInvariant(), Make(rs).GetPacketType().ToString());
			Assert.Equal(type + 1, Make(rs).GetPacketType());
		}
		Assert.Equal(new[] { "PT_CG_Mission_DailyCounting_RQ" }, unpaired);
		// The reverse check runs over the enum: every _RS value minus 1 must be its _RQ.
		foreach (PacketType rs in Enum.GetValues(typeof(PacketType)).Cast<PacketType>().Where(t => t.ToString().EndsWith("_RS")))
			Assert.Equal(rs.ToString().Substring(0, rs.ToString().Length - 2) + "RQ", (rs - 1).ToString());
	}

	[Fact]
	public void ItemListTravelsCompressed_AndRoundTrips()
	{
		PT_CG_Item_GetList_RS rs = new PT_CG_Item_GetList_RS();
		for (int i = 1; i <= 20; ++i)
		{
			rdItem item = new rdItem() { Code = 100 + i, Slot = i, Lv = i, Equip = i == 3, Beyond = eBeyond.ANCIENT };
			item.BaseOpt.Add(new rdOption() { Kind = eOption.MINATK, Value = i });
			item.AddOpts.Add(new rdOption() { Kind = eOption.SETPoison, Value = 1, Remelt = true, Index = 2 });
			rs.m_rdItems.Add(item);
		}
		byte[] wire = Wire(rs);
		// The field name is absent from the raw bytes, so the body is not plain JSON and must be
		// decompressed before it is parsed.
		Assert.DoesNotContain("m_rdItems", Encoding.UTF8.GetString(wire));
		PT_CG_Item_GetList_RS got = Receive(wire)[0].Decompress().Parse<PT_CG_Item_GetList_RS>();
		// Comparing JSON serializations checks every item and option field at once.
		Assert.Equal(JsonConvert.SerializeObject(rs.m_rdItems), JsonConvert.SerializeObject(got.m_rdItems));
	}

	[Fact]
	public void ErrorResponse_ParsesToNull_AndReportsCode()
	{
		Packet p = Receive(Wire(new PT_CG_Lord_CreateLord_RS() { ErrorCode = eErrorCode.Lord_AlreadyExistName }))[0];
		eErrorCode told = eErrorCode.SUCCESS;
		// With a handler passed in, an error response parses to null and the handler receives the
		// code.
		Assert.Null(p.Parse<PT_CG_Lord_CreateLord_RS>(delegate(string msg, eErrorCode e) { told = e; }));
		Assert.Equal(eErrorCode.Lord_AlreadyExistName, told);

		// Without a handler, the static Packet.OnErrorResponse is called; it is shared by
		// everything, so it is restored in the finally.
		Action<eErrorCode> saved = Packet.OnErrorResponse;
		told = eErrorCode.SUCCESS;
		try
		{
			Packet.OnErrorResponse = delegate(eErrorCode e) { told = e; };
			Assert.Null(p.Parse<PT_CG_Lord_CreateLord_RS>());
			Assert.Equal(eErrorCode.Lord_AlreadyExistName, told);
		}
		finally
		{
			Packet.OnErrorResponse = saved;
		}
	}
}
