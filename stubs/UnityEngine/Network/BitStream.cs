// Stand-in for Unity's BitStream: the state of an observed component, written by the view's owner in
// OnSerializeNetworkView and read back in the same order on the other peers.
using System.IO;

namespace UnityEngine
{
	public sealed class BitStream
	{
		readonly BinaryWriter writer;
		readonly BinaryReader reader;

		internal BitStream() { writer = new BinaryWriter(new MemoryStream()); }
		internal BitStream(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }

		public bool isWriting { get { return writer != null; } }
		public bool isReading { get { return reader != null; } }

		internal byte[] ToArray() { return ((MemoryStream)writer.BaseStream).ToArray(); }

		public void Serialize(ref int value) { if (isWriting) writer.Write(value); else value = reader.ReadInt32(); }
		public void Serialize(ref float value) { if (isWriting) writer.Write(value); else value = reader.ReadSingle(); }

		public void Serialize(ref Vector3 value)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
		}

		public void Serialize(ref Quaternion value)
		{
			Serialize(ref value.x);
			Serialize(ref value.y);
			Serialize(ref value.z);
			Serialize(ref value.w);
		}
	}
}
