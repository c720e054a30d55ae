/*
 * An item as Global keeps it in memory: the rdItem's JSON, XORed with a byte picked when it is
 * stored. Slot stays readable for lookups. Converting to rdItem decodes a fresh copy; converting
 * from rdItem encodes a copy, so later edits to that rdItem do not reach the stored one.
 */
using System;
using System.Text;
using fmCommon;
using Newtonsoft.Json;
using UnityEngine;

public class encItem
{
    byte key;
    byte[] encoded;

    public int Slot { get; private set; }

    public bool Equip
    {
        set
        {
            rdItem item = Decode();
            item.Equip = value;
            Encode(item);
        }
    }

    encItem(rdItem item)
    {
        Slot = item.Slot;
        Encode(item);
    }

    void Encode(rdItem item)
    {
        key = (byte)(Time.frameCount + Slot);
        encoded = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item));
        for (int i = 0; i < encoded.Length; ++i)
            encoded[i] ^= key;
    }

    rdItem Decode()
    {
        byte[] bytes = (byte[])encoded.Clone();
        for (int i = 0; i < bytes.Length; ++i)
            bytes[i] ^= key;
        return JsonConvert.DeserializeObject<rdItem>(Encoding.UTF8.GetString(bytes));
    }

    public static implicit operator encItem(rdItem item)
    {
        return item == null ? null : new encItem(item);
    }

    public static implicit operator rdItem(encItem item)
    {
        return item == null ? null : item.Decode();
    }
}
