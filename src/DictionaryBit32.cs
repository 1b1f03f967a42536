/*
 * Stores on/off flags per key, packing 32 of them into one int bitmask, and tracks whether any
 * flag has changed since the last save or load. The indexer sends writes to Open or Close, which
 * mark the dictionary dirty only when a bit actually changes.
 */
using System.Collections.Generic;
using System;
using System.Runtime.Serialization;

// 二値フラグ辞書クラス
[System.Serializable]
class DictionaryBit32<T> where T : struct
{
    Dictionary<T, int> flags = new Dictionary<T, int>();
    [NonSerialized]
    bool dirty;
    public DictionaryBit32() { }
    public bool isDirty { get { return dirty; } }
    [OnSerialized]
    void OnSerialized(StreamingContext context)
    {
        dirty = false;
    }
    [OnDeserialized]
    void OnDeserialized(StreamingContext context)
    {
        dirty = false;
    }
    bool IsBitOn(int x, int index)
    {
        // C# masks an int shift count to five bits, so index 32 addresses bit 0 again.
        return ((x & (1 << index)) == 0) ? false : true;
    }
    bool IsOpen(T key, int index)
    {
        if (flags.ContainsKey(key))
        {
            return IsBitOn(flags[key], index);
        }

        return false;
    }
    void Open(T key, int index)
    {
        if (flags.ContainsKey(key))
        {
            if (IsBitOn(flags[key], index))
                return;

            // For example, a key holding 8 (bit 3) becomes 9 after opening index 0.
            flags[key] |= 1 << index;
        }
        else
        {
            flags.Add(key, 1 << index);
        }

        dirty = true;
    }
    void Close(T key, int index)
    {
        if (IsOpen(key, index))
        {
            // XOR is reached only when the bit is on, so it always clears that bit, and the key
            // stays in the dictionary even if its mask becomes 0.
            flags[key] ^= 1 << index;
            dirty = true;
        }
    }
    public void Apply(DictionaryBit32<T> src)
    {
        // Replaces all contents without changing the dirty flag.
        flags.Clear();
        foreach (var e in src.flags)
            flags.Add(e.Key, e.Value);
    }
    public bool this[T key, int index]
    {
        get { return IsOpen(key, index); }
        set
        {
            if (value)
                Open(key, index);
            else
                Close(key, index);
        }
    }
    public void Clear()
    {
        flags.Clear();
    }
}
