/*
 * Holds a board coordinate and converts it to and from the two-letter SGF form, where the pass
 * move and an empty string map to each other.
 */
using System;
using UnityEngine;
using System.Text;

namespace Go
{
	public struct Point
	{
		public int x;
		public int y;

		public Point (int xx, int yy)
		{
			this.x = xx;
			this.y = yy;
		}

		public override string ToString ()
		{
			return "(" + x + "," + y + ")";
		}

		public override int GetHashCode ()
		{
			// Shifts x by five bits (times 32) and adds y, so (1,2) hashes to 34.
			return (this.x << 5) + y;
		}

		public static string ConvertToSGF (int x, int y)
		{
			byte[] bytes = new byte[2];
			// Each coordinate becomes a letter counted from 'a', so (0,3) gives "ad".
			bytes [0] = (byte)(x + 'a');
			bytes [1] = (byte)(y + 'a');
			return System.Text.Encoding.ASCII.GetString (bytes);
		}

		public static string ConvertToSGF (Point pnt)
		{
			if (pnt.Equals (Game.PassMove)) {
				return string.Empty;
			} else {
				return (Point.ConvertToSGF (pnt.x, pnt.y));
			}
		}

		public static Point ConvertFromSGF (string sgf)
		{
			if (sgf == string.Empty) {
				return Game.PassMove;
			} else {
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes (sgf);
				// Reads only the first two characters, so "cd" becomes (2,3).
				return new Point (bytes [0] - 'a', bytes [1] - 'a');
			}
		}
	}
}
