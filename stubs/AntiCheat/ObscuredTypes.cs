// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat): a plain stand-in. The Obscured types hold their
// value as it is (nothing to hide from here), with the conversions and operators the game uses.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    [Serializable]
    public struct ObscuredInt
    {
        int value;
        public static implicit operator ObscuredInt(int v) { return new ObscuredInt { value = v }; }
        public static implicit operator int(ObscuredInt o) { return o.value; }
        public static ObscuredInt operator ++(ObscuredInt o) { return o.value + 1; }
        public static ObscuredInt operator --(ObscuredInt o) { return o.value - 1; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredFloat
    {
        float value;
        public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat { value = v }; }
        public static implicit operator float(ObscuredFloat o) { return o.value; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredBool
    {
        bool value;
        public static implicit operator ObscuredBool(bool v) { return new ObscuredBool { value = v }; }
        public static implicit operator bool(ObscuredBool o) { return o.value; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredByte
    {
        byte value;
        public static implicit operator ObscuredByte(byte v) { return new ObscuredByte { value = v }; }
        public static implicit operator byte(ObscuredByte o) { return o.value; }
        public override string ToString() { return value.ToString(); }
    }

    [Serializable]
    public struct ObscuredLong
    {
        long value;
        public static implicit operator ObscuredLong(long v) { return new ObscuredLong { value = v }; }
        public static implicit operator long(ObscuredLong o) { return o.value; }
        public override string ToString() { return value.ToString(); }
    }
}

namespace CodeStage.AntiCheat.Storage
{
    /// <summary>The toolkit's saved-settings store; the game imports the namespace but keeps its data elsewhere.</summary>
    public static class ObscuredPrefs { }
}
