/*
 * Starts the game by building the main menu, whose constructor runs the GTK main loop.
 */
using Gtk;

namespace JalbeTro {
	class Program {
		static void Main(string[] args) {
			// Returns only after the GTK main loop quits.
			new gameMenu();
		}
	}
}
