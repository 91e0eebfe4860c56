/*
 * End-to-end tests of a minesweeper-style GTK game, run by driving the real program as a player
 * would. Each test hands Play an iterator script, and Play schedules it with GLib timeouts before
 * it invokes the assembly's entry point, so every step runs inside the program's own main loop.
 * Helpers find widgets by walking the tree under the window titled "MAIN MENU". They reach the
 * game object through a box's press handler and read its private fields by reflection to learn
 * mines, counts and open state. A failing step is stored, the windows are destroyed and the loop
 * quits; the failure is rethrown once Main returns.
 */
using Gtk;
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace JalbeTro.Tests {
	/// Plays the game as a player does: Program.Main runs the GTK loop, and a script of steps,
	/// queued with GLib.Timeout, clicks the boxes with real pointer events from xdotool.
	/// Each step yields the milliseconds to wait before the next one.
	[TestFixture]
	public class GameTests {
		/// <summary>
		/// Used both for the game's private fields and for the private BeforeSignals property of
		/// GLib.Object.
		/// </summary>
		private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
		private const string LOST = "Too bad...\nYou stepped on a mine!";
		private const string WON = "Congratulations!\nYou cleared all mines!";
		/// <summary>
		/// Play runs this assembly's entry point, and Shows compares widget images against pictures
		/// this assembly holds.
		/// </summary>
		private static readonly Assembly game = typeof(JalbeTro).Assembly;

		/// Run Program.Main with the script; the program ends with the script, if not before
		private void Play(IEnumerable<int> script) {
			// The script runs lazily, so even the code before its first yield runs at the first
			// MoveNext, inside the main loop.
			IEnumerator<int> steps = script.GetEnumerator();
			Exception failure = null;
			uint pending = 0;
			GLib.TimeoutHandler next = null;
			// next runs one step and then schedules itself again, and returning false drops the
			// timeout that fired, so at most one timeout is pending at a time. pending keeps that
			// timeout's id so Play can remove it if Main returns early.
			next = delegate {
				pending = 0;
				try {
					if(steps.MoveNext()) {
						// The yielded value is the delay in milliseconds, so yield return 400 runs
						// the next step 400 ms later.
						pending = GLib.Timeout.Add((uint)steps.Current, next);
						return false;
					}
				} catch(Exception e) {
					// Assertion failures from NUnit are exceptions too; they are kept here and
					// rethrown from Play on the test's own thread after Main returns.
					failure = e;
				}
				// Destroying the windows also ends a modal dialog that is still open.
				DestroyWindows();
				// Reached when the script ends or fails, and ends the loop that Main is running.
				Application.Quit();
				return false;
			};
			// The first step waits 500 ms so that Main has shown the main window.
			pending = GLib.Timeout.Add(500, next);
			game.EntryPoint.Invoke(null, new object[] { new string[0] });
			// If the program ended before the script did, as Yes in the exit dialog does, a
			// timeout is still queued. It is removed here so it cannot fire in the next test's
			// loop.
			if(pending != 0)
				GLib.Source.Remove(pending);
			// Leftover windows would make the Single lookups of the next test see two main
			// windows.
			DestroyWindows();
			// Rethrowing through ExceptionDispatchInfo keeps the stack trace of the failing step.
			if(failure != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
		}

		/// Destroy the program's windows; GTK's own popups, such as the tooltip window, stay
		private static void DestroyWindows() {
			foreach(Window w in Window.ListToplevels().Where(w => w.Type == WindowType.Toplevel))
				w.Destroy();
		}

		/// <summary>
		/// Depth-first and in pre-order: each widget comes before its descendants.
		/// </summary>
		private static IEnumerable<Widget> All(Widget w) {
			yield return w;
			if(w is Container)
				foreach(Widget c in ((Container)w).Children)
					foreach(Widget d in All(c))
						yield return d;
		}

		private static Window MainWindow() {
			// Single throws unless exactly one window has this title; the window keeps the title
			// during play as well.
			return Window.ListToplevels().Single(w => w.Title == "MAIN MENU");
		}

		private static Button Find(string label) {
			return All(MainWindow()).OfType<Button>().Single(b => b.Label == label);
		}

		/// Messages of the in-game menus that the window shows
		private static string[] Messages() {
			// Only labels whose parent is an HBox count, which leaves out the header label that
			// sits in a Fixed.
			return All(MainWindow()).OfType<Label>().Where(l => l.Parent is HBox).Select(l => l.Text).ToArray();
		}

		private static MessageDialog Dialog() {
			// Throws if no dialog is visible yet, so a step waits after the click that opens one.
			return Window.ListToplevels().OfType<MessageDialog>().Single(d => d.Visible);
		}

		private static void Xdotool(Widget w, params string[] action) {
			int x, y;
			// The pointer goes to the widget's centre. Allocation is added to the screen origin of
			// its GdkWindow, so an origin of (100, 50) with X = 20 and Width = 30 gives x = 100 +
			// 20 + 15 = 135.
			w.GdkWindow.GetOrigin(out x, out y);
			x += w.Allocation.X + w.Allocation.Width / 2;
			y += w.Allocation.Y + w.Allocation.Height / 2;
			// WaitForExit makes sure the event has been sent. The game handles it once the step
			// yields back to the loop.
			Process.Start("xdotool", "mousemove " + x + " " + y + " " + string.Join(" ", action)).WaitForExit();
		}

		private static void Click(Widget w, int button) {
			// Button 1 is a left click and button 3 a right click.
			Xdotool(w, "click", button.ToString());
		}

		private static T Field<T>(object o, string name) {
			return (T)o.GetType().GetField(name, PRIVATE).GetValue(o);
		}

		/// The game that handles the boxes on the window, found through their press handler
		private static JalbeTro Board() {
			// Takes the first box and reads the game object from the handler registered on it.
			mineBox box = All(MainWindow()).OfType<mineBox>().First();
			// The table is keyed by signal name, and the Target of the button_press_event delegate
			// is the game object.
			System.Collections.Hashtable handlers = (System.Collections.Hashtable)typeof(GLib.Object).GetProperty("BeforeSignals", PRIVATE).GetValue(box, null);
			return (JalbeTro)((Delegate)handlers["button_press_event"]).Target;
		}

		private static mineMapData[,] Map(JalbeTro g) {
			return Field<mineMapData[,]>(g, "mineMap");
		}

		private static mineBox Box(JalbeTro g, int row, int col) {
			// Boxes are stored row by row, so on an 8x8 board (2, 3) is index 2 * 8 + 3 = 19.
			return Field<mineBox[]>(g, "btnAry")[row * Map(g).GetLength(1) + col];
		}

		private static IEnumerable<int[]> Cells(JalbeTro g) {
			int n = Map(g).GetLength(0);
			// Assumes a square map; for n = 8, i = 19 gives row 19 / 8 = 2 and column 19 % 8 = 3.
			return Enumerable.Range(0, n * n).Select(i => new[] { i / n, i % n });
		}

		/// Boxes around (row, col), the box itself included
		private static IEnumerable<int[]> Around(JalbeTro g, int row, int col) {
			// Gives at most nine cells, and four at a corner.
			return Cells(g).Where(p => Math.Abs(p[0] - row) <= 1 && Math.Abs(p[1] - col) <= 1);
		}

		/// <summary>
		/// In these tests 9 marks a mine, and any other value is the number of mines around the
		/// box.
		/// </summary>
		private static uint Data(JalbeTro g, int[] p) {
			return Map(g)[p[0], p[1]].data;
		}

		private static bool Open(JalbeTro g, int[] p) {
			return Map(g)[p[0], p[1]].isOpen;
		}

		private static string Header(JalbeTro g) {
			return ((Label)Field<Fixed>(g, "header").Children[0]).Text;
		}

		/// True if the image shows the picture that the assembly holds under the name
		private static bool Shows(Widget img, string name) {
			// Compares the PNG encodings of both pixbufs, so for "flag" the image must match the
			// resource JalbeTro.sgame.sflag.png.
			return img is Image && ((Image)img).Pixbuf.SaveToBuffer("png").SequenceEqual(new Gdk.Pixbuf(game, "JalbeTro.sgame.s" + name + ".png").SaveToBuffer("png"));
		}

		/// Left-click every closed box that is not a mine, empty boxes first, but keep
		private static IEnumerable<int> OpenSafeBoxes(JalbeTro g, int[] keep) {
			while(true) {
				// The map is read again on each pass, so boxes that a cascade has already opened
				// are skipped. Lowest data first means empty boxes open whole regions early. An
				// empty keep matches no cell.
				int[] p = Cells(g).Where(c => Data(g, c) != 9 && !Open(g, c) && !c.SequenceEqual(keep)).OrderBy(c => Data(g, c)).FirstOrDefault();
				if(p == null)
					yield break;
				Click(Box(g, p[0], p[1]), 1);
				yield return 400;
			}
		}

		[Test]
		public void StartShowsTheMainMenu() {
			Play(Start());
		}

		private IEnumerable<int> Start() {
			// Sorting by vertical position checks the menu's order from top to bottom.
			Assert.AreEqual(new[] { "Easy", "Medium", "Hard", "EXIT" }, All(MainWindow()).OfType<Button>().OrderBy(b => b.Allocation.Y).Select(b => b.Label).ToArray());
			yield break;
		}

		[TestCase("Easy", 8, 10)]
		[TestCase("Medium", 12, 22)]
		[TestCase("Hard", 16, 40)]
		public void LevelPlacesMinesAndCounts(string level, int size, int mines) {
			Play(Level(level, size, mines));
		}

		private IEnumerable<int> Level(string level, int size, int mines) {
			Click(Find(level), 1);
			yield return 500;
			JalbeTro g = Board();
			Assert.AreEqual(size * size, All(MainWindow()).OfType<mineBox>().Count());
			Assert.AreEqual(size, Map(g).GetLength(0));
			// Every non-mine box must hold the count of mines among its neighbours.
			Assert.AreEqual(mines, Cells(g).Count(p => Data(g, p) == 9));
			foreach(int[] p in Cells(g).Where(p => Data(g, p) != 9))
				Assert.AreEqual(Around(g, p[0], p[1]).Count(q => Data(g, q) == 9), Data(g, p));
			Assert.AreEqual("Totol Mine:" + mines + ", Flagged Mine:0", Header(g));
		}

		[Test]
		public void OpeningShowsNumbersAndEmptyRegions() {
			Play(Opening());
		}

		private IEnumerable<int> Opening() {
			Click(Find("Easy"), 1);
			yield return 500;
			JalbeTro g = Board();
			Table table = Field<Table>(g, "mapTable");
			// Boxes showing a number from 1 to 8.
			int[][] numbers = Cells(g).Where(p => Data(g, p) != 9 && Data(g, p) != 0).ToArray();

			// A flagged box ignores a left click.
			mineBox flagged = Box(g, numbers[0][0], numbers[0][1]);
			Click(flagged, 3);
			yield return 400;
			Click(flagged, 1);
			yield return 400;
			Assert.IsFalse(Open(g, numbers[0]));
			Assert.AreEqual(mineStatus.FLAGGED, flagged.status);

			// A number box opens alone and shows its number.
			int[] number = numbers.Last();
			Click(Box(g, number[0], number[1]), 1);
			yield return 400;
			// Exactly one box is open, because the flagged box stayed closed.
			Assert.AreEqual(1, Cells(g).Count(p => Open(g, p)));
			// The opened box is shown as an Image placed in the table at that box's column and
			// row.
			Image img = table.Children.OfType<Image>().Single();
			Assert.AreEqual(number[1], ((Table.TableChild)table[img]).LeftAttach);
			Assert.AreEqual(number[0], ((Table.TableChild)table[img]).TopAttach);
			Assert.IsTrue(Shows(img, Data(g, number).ToString()));

			// An empty box opens its whole empty region and the numbers around it but the flagged
			// box, and no more.
			int[] empty = Cells(g).First(p => Data(g, p) == 0);
			Click(Box(g, empty[0], empty[1]), 1);
			yield return 400;
			Assert.IsTrue(Open(g, empty));
			// For an open empty box, every neighbour is open except the flagged one. Each open box
			// must also touch an open empty box, counting itself, which rules out boxes opened
			// beyond the region.
			foreach(int[] p in Cells(g).Where(p => Open(g, p)).Where(p => !p.SequenceEqual(number))) {
				if(Data(g, p) == 0)
					Assert.IsTrue(Around(g, p[0], p[1]).All(q => Open(g, q) != q.SequenceEqual(numbers[0])));
				Assert.IsTrue(Around(g, p[0], p[1]).Any(q => Open(g, q) && Data(g, q) == 0));
			}
		}

		[Test]
		public void MarkingCyclesFlagUnknownFree() {
			Play(Marking());
		}

		private IEnumerable<int> Marking() {
			Click(Find("Easy"), 1);
			yield return 500;
			JalbeTro g = Board();
			Fixed imgbox = Field<Fixed>(g, "imgbox");
			mineBox box = Box(g, 0, 0);

			// Each right click moves the box through FLAGGED, UNKNOWN and FREE. imgbox shows the
			// picture of the latest mark and is empty after FREE.
			Click(box, 3);
			yield return 400;
			Assert.AreEqual(mineStatus.FLAGGED, box.status);
			Assert.IsTrue(Shows(box.Child, "flag"));
			Assert.IsTrue(Shows(imgbox.Children.Single(), "flag"));
			Assert.AreEqual("Totol Mine:10, Flagged Mine:1", Header(g));

			Click(box, 3);
			yield return 400;
			Assert.AreEqual(mineStatus.UNKNOWN, box.status);
			Assert.IsTrue(Shows(box.Child, "unknown"));
			Assert.IsTrue(Shows(imgbox.Children.Single(), "unknown"));
			Assert.AreEqual("Totol Mine:10, Flagged Mine:0", Header(g));

			Click(box, 3);
			yield return 400;
			Assert.AreEqual(mineStatus.FREE, box.status);
			Assert.IsNull(box.Child);
			Assert.IsEmpty(imgbox.Children);

			// A left press held past 350 ms flags the box and the release does not open it.
			mineBox held = Box(g, 0, 1);
			// The button stays down for 600 ms, longer than the 350 ms hold.
			Xdotool(held, "mousedown", "1");
			yield return 600;
			Assert.AreEqual(mineStatus.FLAGGED, held.status);
			Xdotool(held, "mouseup", "1");
			yield return 400;
			Assert.AreEqual(mineStatus.FLAGGED, held.status);
			Assert.IsFalse(Open(g, new[] { 0, 1 }));

			// The second of two presses 100 ms apart is dropped.
			mineBox twice = Box(g, 0, 2);
			// Had both clicks counted, the box would end as UNKNOWN. (0, 0) is free again, so (0,
			// 1) and (0, 2) make the two flags.
			Xdotool(twice, "click", "--repeat", "2", "--delay", "100", "3");
			yield return 400;
			Assert.AreEqual(mineStatus.FLAGGED, twice.status);
			Assert.AreEqual("Totol Mine:10, Flagged Mine:2", Header(g));
		}

		[Test]
		public void SteppingOnAMineLoses() {
			Play(Mine(false));
		}

		[Test]
		public void SteppingOnAMineWithOneSafeBoxLeftOnlyLoses() {
			Play(Mine(true));
		}

		private IEnumerable<int> Mine(bool oneSafeBoxLeft) {
			Click(Find("Easy"), 1);
			yield return 500;
			JalbeTro g = Board();
			if(oneSafeBoxLeft) {
				// A box with no empty neighbour is opened by no other click.
				int[] keep = Cells(g).FirstOrDefault(p => Data(g, p) != 9 && Around(g, p[0], p[1]).All(q => Data(g, q) != 0));
				if(keep == null)
					Assert.Ignore("every safe box has an empty neighbour on this board");
				foreach(int wait in OpenSafeBoxes(g, keep))
					yield return wait;
				// Exactly one safe box is still closed when the mine is stepped on.
				Assert.AreEqual(1, Cells(g).Count(p => Data(g, p) != 9 && !Open(g, p)));
			}
			int[] mine = Cells(g).First(p => Data(g, p) == 9);
			Click(Box(g, mine[0], mine[1]), 1);
			yield return 400;
			Assert.AreEqual(LOST, Dialog().Text);
			Dialog().Respond(ResponseType.Ok);
			yield return 400;
			// After OK only the loss message is shown, not the win message.
			Assert.AreEqual(new[] { LOST }, Messages());
		}

		[Test]
		public void ClearingTheFieldWins() {
			Play(Clearing());
		}

		private IEnumerable<int> Clearing() {
			Click(Find("Easy"), 1);
			yield return 500;
			JalbeTro g = Board();
			foreach(int wait in OpenSafeBoxes(g, new int[0]))
				yield return wait;
			// Opening the last safe box wins with no dialog to answer.
			Assert.AreEqual(new[] { WON }, Messages());
		}

		[Test]
		public void InGameMenuEscapesRestartsAndReturns() {
			Play(InGameMenu());
		}

		private IEnumerable<int> InGameMenu() {
			Click(Find("Easy"), 1);
			yield return 500;
			JalbeTro g = Board();
			Click(Box(g, 0, 0), 3);
			yield return 400;
			Click(Find("X"), 1);
			yield return 400;
			Assert.AreEqual(new[] { "You escaped from the field!" }, Messages());

			Click(Find("Play Again"), 1);
			yield return 400;
			Assert.IsEmpty(Messages());
			// An Easy board has 8 * 8 = 64 boxes, and the right-click flag is gone. g is read
			// again after Play Again, so the reset happens in the same game object.
			Assert.AreEqual(64, All(MainWindow()).OfType<mineBox>().Count(b => b.status == mineStatus.FREE));
			Assert.AreEqual(10, Cells(g).Count(p => Data(g, p) == 9));
			Assert.IsFalse(Cells(g).Any(p => Open(g, p)));
			Assert.AreEqual("Totol Mine:10, Flagged Mine:0", Header(g));

			Click(Find("X"), 1);
			yield return 400;
			Click(Find("Return to Main Menu"), 1);
			yield return 400;
			Assert.IsInstanceOf<Table>(MainWindow().Child);
			Assert.AreEqual("Easy", Find("Easy").Label);
		}

		[Test]
		public void ExitAsksAndYesEndsTheProgram() {
			Play(Exit());
		}

		private IEnumerable<int> Exit() {
			Click(Find("EXIT"), 1);
			yield return 400;
			Assert.AreEqual("Are you sure to exit?", Dialog().Text);
			Dialog().Respond(ResponseType.No);
			yield return 400;
			Assert.IsTrue(MainWindow().Visible);

			Click(Find("Easy"), 1);
			yield return 500;
			Click(Find("X"), 1);
			yield return 400;
			Click(Find("EXIT"), 1);
			yield return 400;
			Dialog().Respond(ResponseType.No);
			yield return 400;
			Assert.IsTrue(MainWindow().Visible);

			// Closing the window, as a window manager does it.
			Gdk.Event close = Gdk.EventHelper.New(Gdk.EventType.Delete);
			// GdkEventAny holds the event type first and then the window pointer, which lies at
			// the offset of one pointer size on both 32- and 64-bit platforms.
			Marshal.WriteIntPtr(close.Handle, IntPtr.Size, MainWindow().GdkWindow.Handle);
			Gdk.EventHelper.Put(close);
			yield return 400;
			Assert.AreEqual("Are you sure to exit?", Dialog().Text);
			Dialog().Respond(ResponseType.Yes);
			// Yes should end Main, which removes the pending timeout, so this step runs only if
			// the program is still going after 2 seconds.
			yield return 2000;
			Assert.Fail("Yes did not end the program");
		}
	}
}
