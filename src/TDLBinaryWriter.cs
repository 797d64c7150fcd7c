using System;
using System.IO;


using UnityEngine;

// Writer counterpart of TDLBinaryReader: the same big-endian encodings, 24-bit ints, small strings,
// WorldPosition and Quaternion. A save file starts with an 8-byte header: the sanity pattern and the
// file length. writeValidationHeaderDummy reserves it (with a pattern that is not the sanity pattern),
// WriteValidation fills it in once the file is closed, isValidFile checks it before a load.
public class TDLBinaryWriter  {
	
	public static uint sanityPattern = 0x54444C31;		// good file
	public static uint failedPattern = 0x4641494C;		// write was not completed
	
	private FileStream fs;
    private BinaryWriter bw;
	
    public TDLBinaryWriter(string filePathAndFullName) {
        fs = File.Open(filePathAndFullName, FileMode.Create);
        bw = new BinaryWriter(fs);
    }
	
	#region helperCalls
	
	public void Close() {
		bw.Close();
		fs.Close();
		bw = null;
		fs = null;
	}
	
	public void writeValidationHeaderDummy() {
		writeUInt32(failedPattern);
		writeUInt32(0);
	}
	
	// Fills in the header of a closed file: the sanity pattern and the file length when the write
	// succeeded, the failed pattern otherwise.
	public static void WriteValidation(string fileName, bool failed) {
		using (FileStream f = File.Open(fileName, FileMode.Open, FileAccess.ReadWrite)) {
			uint len = (uint)f.Length;
			f.Seek(0, SeekOrigin.Begin);
			byte[] h = new byte[8];
			putBigEndian(h, 0, failed ? failedPattern : sanityPattern);
			putBigEndian(h, 4, len);
			f.Write(h, 0, 8);
		}
	}
	
	// True when the file exists, carries the sanity pattern and is as long as when it was written.
	public static bool isValidFile(string fileName) {
		if (!File.Exists(fileName)) {
			return false;
		}
		byte[] h = new byte[8];
		long len;
		using (FileStream f = File.Open(fileName, FileMode.Open, FileAccess.Read)) {
			len = f.Length;
			if (len < 8 || f.Read(h, 0, 8) != 8) {
				return false;
			}
		}
		return getBigEndian(h, 0) == sanityPattern && getBigEndian(h, 4) == (uint)len;
	}
	
	static void putBigEndian(byte[] b, int at, uint v) {
		b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
	}
	
	static uint getBigEndian(byte[] b, int at) {
		return ((uint)b[at] << 24) | ((uint)b[at + 1] << 16) | ((uint)b[at + 2] << 8) | b[at + 3];
	}
	
	void writeBigEndian(byte[] a) {
		if (BitConverter.IsLittleEndian) { Array.Reverse(a); }
		bw.Write(a);
	}
	
	public void writeByte(byte v) { bw.Write(v); }
    public void writeSByte(sbyte v) { bw.Write(v); }
    public void writeBool(bool v) { bw.Write(v); }
    public void writeUShort(ushort v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeChar(char v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeUInt24(uint v) {
        bw.Write((byte)(v >> 16)); bw.Write((byte)(v >> 8)); bw.Write((byte)v);
    }
    public void writeInt32(int v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeUInt32(uint v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeUInt64(ulong v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeFloat(float v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeDouble(double v) { writeBigEndian(BitConverter.GetBytes(v)); }
    public void writeString(string s) {
        writeUShort((ushort)s.Length);
        for (int i = 0; i < s.Length; i++) { writeChar(s[i]); }
    }
    public void writeSmallString(string s) {
        writeByte((byte)s.Length);
        for (int i = 0; i < s.Length; i++) { writeChar(s[i]); }
    }
	
	public void writeWP(WorldPosition wp) {
		writeDouble(wp.x);
		writeFloat(wp.y);
		writeDouble(wp.z);
	}
	
	public void writeQuat(Quaternion q) {
		writeFloat(q.x);
		writeFloat(q.y);
		writeFloat(q.z);
		writeFloat(q.w);
	}
	#endregion helper calls
}
