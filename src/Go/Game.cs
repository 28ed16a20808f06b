using System.Collections.Generic;
using System.Text;

namespace Go
{
	/// <summary>
	/// A problem: its board with the setup stones, its root comment and its main line (the first
	/// variation at every branch).
	/// </summary>
	public class Game
	{
		public static readonly Point PassMove = new Point (-1, -1);

		public Content[,] board = new Content[19, 19];
		public string comment;
		public List<Content> mainLineColors = new List<Content> ();
		public List<Point> mainLine = new List<Point> ();

		public int size {
			get { return board.GetLength (0); }
		}

		public Content this [Point pnt] {
			get { return board [pnt.x, pnt.y]; }
			set { board [pnt.x, pnt.y] = value; }
		}

		public static Game FromSGF (string sgf)
		{
			Game game = new Game ();
			string ident = "";
			// Every node before the first ')' lies on the main line.
			for (int i = 0; i < sgf.Length && sgf [i] != ')'; i++) {
				if (char.IsUpper (sgf [i])) {
					ident = (i > 0 && char.IsUpper (sgf [i - 1]) ? ident : "") + sgf [i];
				} else if (sgf [i] == '[') {
					StringBuilder value = new StringBuilder ();
					for (i++; sgf [i] != ']'; i++) {
						if (sgf [i] == '\\') i++;
						value.Append (sgf [i]);
					}
					game.SetProperty (ident, value.ToString ());
				}
			}
			return game;
		}

		void SetProperty (string ident, string value)
		{
			switch (ident) {
			case "SZ":
				board = new Content[int.Parse (value), int.Parse (value)];
				break;
			case "AB":
				this [Point.ConvertFromSGF (value)] = Content.Black;
				break;
			case "AW":
				this [Point.ConvertFromSGF (value)] = Content.White;
				break;
			case "C":
				if (comment == null) comment = value;
				break;
			case "B":
			case "W":
				mainLineColors.Add (ident == "B" ? Content.Black : Content.White);
				mainLine.Add (Point.ConvertFromSGF (value));
				break;
			}
		}

		/// <summary>
		/// Places a stone and takes off the opponent groups left with no liberty. An occupied point,
		/// or a move that leaves its own group with no liberty, is refused and changes nothing.
		/// </summary>
		public bool Play (Content color, Point pnt, List<Point> captured)
		{
			if (this [pnt] != Content.Empty) return false;
			this [pnt] = color;
			foreach (Point neighbour in Neighbours (pnt)) {
				List<Point> dead = this [neighbour] != color ? DeadGroup (neighbour) : null;
				if (dead == null) continue;
				foreach (Point stone in dead) this [stone] = Content.Empty;
				captured.AddRange (dead);
			}
			if (DeadGroup (pnt) != null) {
				this [pnt] = Content.Empty;
				return false;
			}
			return true;
		}

		// The group of stones at pnt when it has no liberty, else null.
		List<Point> DeadGroup (Point pnt)
		{
			if (this [pnt] == Content.Empty) return null;
			List<Point> group = new List<Point> { pnt };
			for (int i = 0; i < group.Count; i++) {
				foreach (Point neighbour in Neighbours (group [i])) {
					if (this [neighbour] == Content.Empty) return null;
					if (this [neighbour] == this [pnt] && !group.Contains (neighbour)) group.Add (neighbour);
				}
			}
			return group;
		}

		IEnumerable<Point> Neighbours (Point pnt)
		{
			if (pnt.x > 0) yield return new Point (pnt.x - 1, pnt.y);
			if (pnt.x < size - 1) yield return new Point (pnt.x + 1, pnt.y);
			if (pnt.y > 0) yield return new Point (pnt.x, pnt.y - 1);
			if (pnt.y < size - 1) yield return new Point (pnt.x, pnt.y + 1);
		}
	}
}
