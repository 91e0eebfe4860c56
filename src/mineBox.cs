using Gtk;

namespace JalbeTro {
	/// mine box inherits button, and has more informations like status, posX, posY
	public class mineBox:Button {

		/// <summary>
		/// Row and column of this box in the grid; btnAry holds it at index rowPos*tableColCount +
		/// colPos.
		/// </summary>
		public uint rowPos;
		public uint colPos;
		
		public mineStatus status;
	}
}
