/*
 * Serializes PlaySummary and ScoreData records field by field to and from Unity networking
 * streams. Nothing in the stream labels a field, so each reader must consume fields in exactly the
 * order its writer emits them. Integers travel as packed unsigned values and are cast back to
 * their own types on read. Score arrays carry a 16-bit count first: a null array writes zero, and
 * a zero count reads back as an empty array.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity {
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class GeneratedNetworkCode {
		/// <summary>
		/// Object-initializer assignments run top to bottom, so the reads follow the writer's
		/// order: PlayTime, Score, six kill counts, then KilledBy.
		/// </summary>
		public static FIX.Zendano.PlaySummary _ReadPlaySummary_None(NetworkReader reader) {
			return new FIX.Zendano.PlaySummary
			{
				PlayTime = reader.ReadString(),
				Score = (int)reader.ReadPackedUInt32(),
				BlockTriangleKillCnt = (short)reader.ReadPackedUInt32(),
				BlockSquareKillCnt = (short)reader.ReadPackedUInt32(),
				BlockPentagonKillCnt = (short)reader.ReadPackedUInt32(),
				PlayerTriangleKillCnt = (short)reader.ReadPackedUInt32(),
				PlayerSquareKillCnt = (short)reader.ReadPackedUInt32(),
				PlayerPentagonKillCnt = (short)reader.ReadPackedUInt32(),
				KilledBy = reader.ReadString(),
			};
		}

		public static void _WritePlaySummary_None(NetworkWriter writer, FIX.Zendano.PlaySummary value) {
			writer.Write(value.PlayTime);
			// Casting int to uint keeps the bit pattern, so a negative score still comes back
			// unchanged through the reader's (int) cast.
			writer.WritePackedUInt32((uint)value.Score);
			// Each short kill count is widened to uint here and narrowed back with (short) on
			// read, so it comes back unchanged.
			writer.WritePackedUInt32((uint)value.BlockTriangleKillCnt);
			writer.WritePackedUInt32((uint)value.BlockSquareKillCnt);
			writer.WritePackedUInt32((uint)value.BlockPentagonKillCnt);
			writer.WritePackedUInt32((uint)value.PlayerTriangleKillCnt);
			writer.WritePackedUInt32((uint)value.PlayerSquareKillCnt);
			writer.WritePackedUInt32((uint)value.PlayerPentagonKillCnt);
			writer.Write(value.KilledBy);
		}

		/// <summary>
		/// Writes the five ScoreData fields in declaration order. Any change here needs the same
		/// change in _ReadScoreData_None.
		/// </summary>
		public static void _WriteScoreData_None(NetworkWriter writer, FIX.Zendano.ScoreData value) {
			writer.Write(value.DisplayName);
			writer.WritePackedUInt32((uint)value.DisplayCode);
			writer.WritePackedUInt32((uint)value.Level);
			writer.WritePackedUInt32((uint)value.Score);
			writer.WritePackedUInt32((uint)value.Place);
		}

		public static void _WriteArrayScoreData_None(NetworkWriter writer, FIX.Zendano.ScoreData[] value) {
			// Null and empty arrays both write a zero count, so the reader cannot tell them apart
			// and returns an empty array for either.
			if (value == null) {
				writer.Write((UInt16)0);
				return;
			}
			// The length is stored as a UInt16, so the count field covers 0 to 65,535 entries.
			writer.Write((UInt16)value.Length);
			for (UInt16 i = 0; i < value.Length; i++) {
				_WriteScoreData_None(writer, value[i]);
			}
		}

		/// <summary>
		/// Reads in the same order _WriteScoreData_None writes: name, code, level, score, then
		/// place.
		/// </summary>
		public static FIX.Zendano.ScoreData _ReadScoreData_None(NetworkReader reader) {
			return new FIX.Zendano.ScoreData
			{
				DisplayName = reader.ReadString(),
				DisplayCode = (int)reader.ReadPackedUInt32(),
				Level = (int)reader.ReadPackedUInt32(),
				Score = (int)reader.ReadPackedUInt32(),
				Place = (int)reader.ReadPackedUInt32(),
			};
		}

		public static FIX.Zendano.ScoreData[] _ReadArrayScoreData_None(NetworkReader reader) {
			// Reads the 16-bit count written by _WriteArrayScoreData_None. A zero count gives a
			// new empty array, not null.
			Int32 count = reader.ReadUInt16();
			if (count == 0) {
				return new FIX.Zendano.ScoreData[0];
			}
			FIX.Zendano.ScoreData[] array = new FIX.Zendano.ScoreData[count];
			for (int i = 0; i < count; i++) {
				array[i] = _ReadScoreData_None(reader);
			}
			return array;
		}

	}
}
