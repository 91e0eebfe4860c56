using Gtk;
using System;
using System.Collections;
using System.Threading;
using System.Reflection;

namespace JalbeTro {
	/// Enum for game size
	public enum gameSize {SMALL=0x201, MEDIUM, BIG};

	/// Enum for data in board
	public enum dataBoxType {EMPTY = 0x101, MINE, NUM};

	/// stucture for mine map
	/// isOpen indicates if the box is opened or not
	public struct mineMapData {
		/// <summary>
		/// 0 means no adjacent mine, 1 to 8 is the adjacent mine count, 9 marks a mine; getBoxType
		/// quits on any other value.
		/// </summary>
		public uint data;
		public bool isOpen;
	}

	/// Enum for status in each box.
	/// If the box is free, then the status is free
	/// After the box is opened, we don't care about this box.
	///
	/// If the user right click the left button of the mouse,
	/// it will transit into 'flagged' status. If it's toggled again,
	///	then it become to 'unknown'
	public enum mineStatus {FREE = 0x301,FLAGGED,UNKNOWN};

	/// A structure that is for using stack
	public struct coord {
		/// <summary>
		/// Grid position of an empty box waiting in chkstk for its neighbours to be opened.
		/// </summary>
		public uint rowPos;
		public uint colPos;
	};

	/// Class for game 
	public class JalbeTro {
		/// Wait time for recognizing a long press (msec)
		private const int MINWAITTIME = 350;

		/// Threshold for duplicated press signals (msec)
		private const uint CLICK_THRESHOLD = 360;

		private const string TOTAL_MINE_SMALL_MSG = "Totol Mine:10";
		private const string TOTAL_MINE_MEDIUM_MSG = "Totol Mine:22";
		private const string TOTAL_MINE_BIG_MSG = "Totol Mine:40";
		private const string YOU_LOST_MSG = "Too bad...\nYou stepped on a mine!";
		private const string YOU_WON_MSG = "Congratulations!\nYou cleared all mines!";
		private const string YOU_LEFT_MSG = "You escaped from the field!";
		private const string PLAY_AGAIN_LBL = "Play Again";
		private const string RETURN_TO_MENU_LBL = "Return to Main Menu";
		private const string EXIT_LBL = "EXIT";

		/// Window for all game components
		private Gtk.VBox win; 

	/// Header bar : shows remaining mines, flag sign and quit button
		private Gtk.Fixed header;

		/// Image container in header.
		/// (Offset : 150, 0)
		private Gtk.Fixed imgbox;

		/// Message to show total mines
		private string headerMessage;

		/// Main map table
		private Gtk.Table mapTable;

		/// button array 
		private mineBox[] btnAry;

		/// Timer id for long press
		private uint gameTimerID;

		/// Stack for record
		private System.Collections.Stack chkstk;

		/// Assembly for loading images
		private Assembly asm;

		/// Flag for workaround
		private bool isButtonReleased;

		/// Flag for validate first mouse pressing
		private bool isValidPress = false;

		/// Timestamp  of mouse pressing
		private uint pressTime = 0;

	/// Saved toggled window for back operation
		private object _parent;

		/// rowsize and colsize of actual array
		private int tableRowCount;
		private int tableColCount;

		/// counter for managing map
		private int minecount;
		private int boxcount;
		private int flagcount;

		/// Size of table
		private gameSize gameSize;

		/// Main map for represent mines and numbers
		private mineMapData[,] mineMap;

		/// \param size	Size of the map
		public JalbeTro(gameSize size, object parent) {
			/// 1. Save up the parent for back operation
			_parent = parent;

			/// 2. Initialize gui
			Application.Init();

			this.gameSize = size;
			asm = System.Reflection.Assembly.GetExecutingAssembly();

			isButtonReleased = true;

			/// 3. Initialize map information
			switch(size) {
				case gameSize.SMALL : 
					tableRowCount = 8; 
					tableColCount = 8; 
					break;
				case gameSize.MEDIUM : 
					tableRowCount = 12; 
					tableColCount = 12; 
					break;
				case gameSize.BIG : 
					tableRowCount = 16; 
					tableColCount = 16; 
					break;
			}

			flagcount = 0;

			// Every box starts closed; openBox decrements this value.
			boxcount = tableRowCount*tableColCount;

			chkstk = new System.Collections.Stack(tableRowCount*tableColCount);

			/// 4. Initialize Mine map and main table
			mineMap = CreateMineMap((uint)tableRowCount, (uint)tableColCount);
			mapTable = CreateTable((uint)tableRowCount,(uint)tableColCount);
			mapTable.SetSizeRequest(240,240);

			// fillMineMap sets headerMessage, so it must run before the header label below is
			// built.
			fillMineMap(size);

			/// 5. Initialize Menu(excepts the main table)
			win = new VBox(false,0);
			
			header = new Gtk.Fixed();
			header.SetSizeRequest(240,20);

			imgbox = new Gtk.Fixed();

			/// Message for showing mine number
			Label headerLabel = new Label(headerMessage + ", Flagged Mine:0");

			/// Exit button
			Button exitbtn = new Button("X");
			exitbtn.SetSizeRequest(60,20);

			exitbtn.Clicked += new EventHandler(ExitBtn_Clicked);
			imgbox.SetSizeRequest(20,20);
			
			header.Put(headerLabel,5,4);
			header.Put(imgbox,155,0);
			header.Put(exitbtn,180,0);

			
			win.Add(header);
			win.Add(mapTable);
			win.ShowAll();
		}
	
		/// Create a table component
		/// \param	row	table row size
		/// \param	col	table column size
		/// \return	table
		private Gtk.Table CreateTable(uint row, uint col) {
			Table t = new Table(row, col, true);
			t.BorderWidth = 0;

			btnAry = new mineBox[row*col];

			for (uint l=0 ; l < row*col ; l++) {
				btnAry[l] = new mineBox();
				btnAry[l].status = mineStatus.FREE;

				btnAry[l].ButtonPressEvent += new ButtonPressEventHandler(btn_pressed);
				btnAry[l].ButtonReleaseEvent += new ButtonReleaseEventHandler(btn_released);
			}

			for (uint i=0; i < row; i++) {
				for (uint j=0; j < col ; j++) {
					btnAry[i*col + j].rowPos = i;
					btnAry[i*col + j].colPos = j;
					t.Attach(btnAry[i*col + j], j, j + 1, i, i + 1);
				}
			}
			t.ShowAll();
			return t;
		}

		/// Place mines in random place using pseudorandom produced by Random class
		/// \param	row
		/// \param	col
		/// \return	boolean for success or not
		private bool placeMine(uint row, uint col) {
			
			/// In case of itself is not a mine
			if(getBoxType(row,col) != dataBoxType.MINE) {
				/// In that row and column, if there's no available number box, then return false
				uint i = row-1;
				uint j = col-1;
				bool isAvailableBox = false;

				for(uint k = 0; k < 3; k++) {
					// i+k is unsigned, so row-1 for row 0 wraps to a huge value and fails the
					// upper-bound test; the test against 0 is never true.
					if(i+k < 0 || i+k >= tableRowCount) continue;
					for(uint l = 0; l < 3; l++) {
						if(j+l < 0 || j+l >= tableColCount) continue;
						// The inner test repeats the outer one on the centre box, so in practice
						// this is true whenever any neighbour, the centre included, is not a mine.
						if(getBoxType(i+k, j+l) != dataBoxType.MINE) {
							if(getBoxType(row,col) != dataBoxType.MINE) {
								isAvailableBox = true;
								break;
							}
						}
						if(isAvailableBox) break;
					}
				}

				/// If there's no available box, then just return false;
				if(!isAvailableBox)
					return false;

				/// Place mine
				mineMap[row, col].data = 9;

				/// and increase mine count of the neighbors
				i = row-1;
				j = col-1;
				for(uint k = 0; k < 3; k++) {
					if(i+k < 0 || i+k >= tableRowCount) continue;
					for(uint l = 0; l < 3; l++) {
						if(j+l < 0 || j+l >= tableColCount) continue;

						// Neighbours that are already mines keep the value 9; a count of at most 8
						// stays below 9.
						if(getBoxType(i+k, j+l) != dataBoxType.MINE)
							mineMap[i+k, j+l].data++;
					}
				}
				
				return true;
			} else
				return false;
		}

		/// Create mine map dynamically according to the size
		/// \param	row
		/// \param	col
		private mineMapData[,] CreateMineMap(uint row, uint col) {
			return new mineMapData[row,col];
		}

		/// Fill up the mine string
		private void fillMineMap(gameSize size) {
			System.Random rng = new Random();

			switch(size) {
				case gameSize.SMALL :
					minecount = 10;
					headerMessage = TOTAL_MINE_SMALL_MSG;
					break;
				case gameSize.MEDIUM :
					minecount = 22;
					headerMessage = TOTAL_MINE_MEDIUM_MSG;
					break;
				case gameSize.BIG :
					minecount = 40;
					headerMessage = TOTAL_MINE_BIG_MSG;
					break;
			}

			uint rn,cn;
			// A failed placement repeats the attempt, so the loop always ends with exactly
			// minecount distinct mines.
			for(int i=0; i < minecount; i++) {
				rn = (uint)rng.Next(tableRowCount);
				cn = (uint)rng.Next(tableColCount);

				// placeMine refuses a box that is already a mine, which stops duplicate positions.
				if(!placeMine(rn,cn))
					i--;
			}
		}

		/// Check if the box is a mine
		/// \param	rownum	row num at that box
		/// \param	colnum	col num at that box
		///	20130924	implement numbers
		private dataBoxType getBoxType(uint rownum, uint colnum) {
			if(mineMap[rownum, colnum].data == 9)
				return dataBoxType.MINE;
			else if(mineMap[rownum, colnum].data == 0)
				return dataBoxType.EMPTY;
			else if(mineMap[rownum, colnum].data < 9 && mineMap[rownum, colnum].data != 0)
				return dataBoxType.NUM;
			else {
				Console.Write("FATAL ERROR!!!");

				Gtk.Application.Quit();
				return (dataBoxType)0; /// Never exec
			}
		}

		/// This function returns mineBox according to the position
		/// 	of the box.
		/// \param	rownum	row num of the box
		/// \param	colnum	col num of the box
		private mineBox getBoxByPos(uint rownum, uint colnum) {
			return btnAry[rownum*tableColCount + colnum];
		}

		/// Open the certain box, call hideall to hide the box
		///	\param	box to open
		private void openBox(ref mineBox box) {
			// Marking the box open first keeps CheckNeighbors from opening or pushing it again.
			mineMap[box.rowPos, box.colPos].isOpen = true;
			box.HideAll();

			box.Destroy();

			// boxcount counts the unopened boxes; once only the mines remain closed, the game is
			// won. For example, SMALL starts at 64 and wins at 10.
			boxcount--;

			// A mine opened through showMineLocations is a loss, so it never wins the game.
			if(boxcount == minecount && getBoxType(box.rowPos, box.colPos) != dataBoxType.MINE) {
				YouWon();
			}

		}

		/// Check if the box is opened or not
		/// \param	rownum	row num of the box
		/// \param	colnum	col num of the box
		/// \return	bool
		private bool isOpen(int rownum, int colnum) {
			return mineMap[rownum,colnum].isOpen;
		}

		/// Check if the neighbors are  clicked or not.
		/// If the neighbor is a number or empty, then open the box.
		///
		/// If the user clicks a box that certain number, then just open it.
		/// Else if the user clicks a empty box, then check its neighbors.
		/// 
		/// This is algorithm for clicking empty box.
		///	\param	rownum	row num of the box
		/// \param	colnum	col num of the box
		private void CheckNeighbors(int rownum, int colnum) {
			/// 1. Check its neighbors whether its opened or not
			int i = rownum-1;
			int j = colnum-1;
			dataBoxType type;

			/// Open their neighbors box first
			for(int k=0; k < 3; k++) {
				if(i+k < 0 || i+k >= tableRowCount) continue;
				for(int l=0; l < 3; l++) {
					if(j+l < 0 || j+l >= tableColCount) continue;

					mineBox np = getBoxByPos((uint)(i+k), (uint)(j+l));

					// Already opened boxes are skipped, so each empty box is pushed at most once;
					// flagged boxes are skipped too, as a left click on them is.
					if(!isOpen(i+k,j+l) && np.status != mineStatus.FLAGGED) {
						type = getBoxType((uint)(i+k), (uint)(j+l));

						switch(type) {
							case dataBoxType.NUM:
								openBox(ref np);
								showNumber(mineMap[i+k, j+l].data,(uint)(i+k), (uint)(j+l));
								break;
							case dataBoxType.EMPTY:
								openBox(ref np);
								
								coord ckchk = new coord();
								ckchk.colPos = (uint)(j+l);
								ckchk.rowPos = (uint)(i+k);
								// An empty neighbour is pushed instead of handled right away;
								// checkStack then spreads the flood fill from it.
								chkstk.Push(ckchk);

								break;
						}
					}
				}
			}

			/// Check the neighbors of neighbors in the stack
			checkStack(ref chkstk);
		}

		/// Load the image from the assembly
		///	\param	num	number of image to show
		///	\param	foldername	folder name where the images are
		///	\return	picture
		private Image loadPicture(uint num, string foldername) {
			Gtk.Image ret;

			string tmp;

			switch(gameSize) {
				case gameSize.SMALL :
					tmp = "s";
					break;
				case gameSize.MEDIUM :
					tmp = "m";
					break;
				case gameSize.BIG :
					tmp = "b";
					break;
				default:
					tmp = "";
					break;
			}

			// 1 to 8 are number images, 9 is a flag, 10 is unknown and 11 is a mine; 0 gives no
			// image.
			switch(num) {
				case 0:
					ret = null;
					break;
				case 1:
					// The resource name is built as "JalbeTro.<folder>.<size letter><name>.png",
					// for example "JalbeTro.sgame.s3.png".
					ret = new Gtk.Image(asm, "JalbeTro." +foldername + "." + tmp + "1.png");
					break;
				case 2:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "2.png");
					break;
				case 3:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "3.png");
					break;
				case 4:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "4.png");
					break;
				case 5:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "5.png");
					break;
				case 6:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "6.png");
					break;
				case 7:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "7.png");
					break;
				case 8:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "8.png");
					break;
				case 9:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername +  "." + tmp + "flag.png");
					break;
				case 10:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername + "." + tmp + "unknown.png");
					break;
				case 11:
					ret = new Gtk.Image(asm, "JalbeTro." +foldername + "." + tmp + "mine.png");
					break;
				default:
					ret = null;
					Console.WriteLine("unable to load the image: wrong number!");
					Gtk.Application.Quit();
					break;
			}
			return ret;
		}

		/// Show picture when flipped
		private void showNumber(uint num, uint rownum, uint colnum) {
			Gtk.Image tmp = new Gtk.Image();
			switch(this.gameSize) {
				case gameSize.SMALL :
					tmp = loadPicture(num, "sgame");
					break;
				case gameSize.MEDIUM :
					tmp = loadPicture(num, "mgame");
					break;
				case gameSize.BIG :
					tmp = loadPicture(num, "bgame");
					break;
			}

			mapTable.Attach(tmp, colnum, colnum+1, rownum, rownum+1);
			win.ShowAll();
		}

		/// Check the stack
		/// \param	stk	LIFO stack of empty boxes to check
		private void checkStack(ref System.Collections.Stack stk) {
			while(stk.Count > 0) {
				coord stkItem = (coord)stk.Pop();
				CheckNeighbors((int)stkItem.rowPos, (int)stkItem.colPos);
			}
		}

		/// Game over scenario if the mine box is hit
		private void GameOver() {
			((gameMenu)_parent).GameOverMessage();
			// GameOverMessage runs a modal dialog, so the in-game menu appears only after it is
			// closed.
			ingameMenu(YOU_LOST_MSG,new Gdk.Color(byte.MaxValue,byte.MinValue,byte.MinValue));
		}

		/// Gobally show all the mines if the box is hit
		///	\param	box	Box to be shown
		private void showMineLocations(ref mineBox box) {
			openBox(ref box);
			// 11 selects the mine image in loadPicture.
			showNumber(11, box.rowPos, box.colPos);
		}

		/// If you're not a mine, then you won
		private void YouWon() {
			ingameMenu(YOU_WON_MSG,new Gdk.Color(byte.MinValue,byte.MaxValue,byte.MinValue));
		}

		/// Setup the ingame menu from the message and its color
		///	\param	message
		///	\param	bgcolor
		private void ingameMenu(string message, Gdk.Color bgcolor) {
			// The header and table are destroyed and replaced by the message and buttons in the
			// same VBox.
			header.Destroy();
			mapTable.Destroy();

			HBox msgBox = new HBox();
			Label msg = new Label(message);
			msgBox.ModifyBg(StateType.Normal, bgcolor);
			msgBox.Add(msg);

			Button restartBtn = new Button(PLAY_AGAIN_LBL);
			Button backbtn = new Button(RETURN_TO_MENU_LBL);
			Button exitbtn = new Button(EXIT_LBL);

			restartBtn.Clicked += new EventHandler(restartBtn_Clicked);
			backbtn.Clicked += new EventHandler(back_Clicked);
			exitbtn.Clicked += new EventHandler(Exit_Game);
			
			win.Add(msgBox);
			win.Add(restartBtn);
			win.Add(backbtn);
			win.Add(exitbtn);
			win.ShowAll();
		}
		/// Action of mouse clicking left, and the sign indicates you touched
		///
		/// It also works that you can't click the flagged sign
		///	\param	box
		private void LeftAction(ref mineBox box) { 
			// Flagged boxes ignore left clicks; boxes marked unknown can still be opened.
			if(box.status == mineStatus.FLAGGED)
				return;

			switch(getBoxType(box.rowPos, box.colPos)) {
				case dataBoxType.MINE : /// Oh, mine touched, game over
					showMineLocations(ref box);
					GameOver();
					break;
				case dataBoxType.NUM : /// Clicked and show the number
					openBox(ref box);
					showNumber(mineMap[box.rowPos, box.colPos].data, box.rowPos, box.colPos);
					break;
				case dataBoxType.EMPTY : /// Clicked and show empty beside its
					openBox(ref box);
	
					CheckNeighbors((int)box.rowPos, (int)box.colPos);
					break;
			}
		}

		/// update the mine count message in header
		///	\param	inc	left right
		private void updateFlaggedCount(int inc) {
			// The header label is expected to be the first child, because it is Put before imgbox
			// and the exit button.
			Label tmp = (Label)header.Children[0];

			string message = headerMessage + ", Flagged Mine:";

			flagcount += inc;
			message += flagcount.ToString();

			tmp.Text = message;
		}

		/// Show the flag or question sign in border of the header sign
		private void ShowHeaderImage(uint picnum) {
			// Any earlier flag or unknown image is removed so that only one image is shown in the
			// header.
			foreach(Widget tmpW in imgbox) {
				tmpW.Destroy();
			}

			Gtk.Image tmp;

			switch(picnum) {
				case 0:
					tmp = null;
					break;
				case 9:
					tmp = Gtk.Image.LoadFromResource("JalbeTro.sgame.sflag.png");
					break;
				case 10:
					tmp = Gtk.Image.LoadFromResource("JalbeTro.sgame.sunknown.png");
					break;
				default:
					tmp = null;
					break;
			}

			if(tmp != null) {
				imgbox.Put(tmp,0,0);
			}
			imgbox.ShowAll();
		}

		/// Action of mouse clicking right button on the box
		/// It transit the three status, free->flagged->unknown->free. (free indicates box didn't touched)
		///	\param	box
		///
		///	20130924	Implement action for unknown sign
		private void RightAction(ref mineBox box) { 

			Image tmp;
			string folder;
			switch(this.gameSize) {
				case gameSize.SMALL :
					folder = "sgame";
					break;
				case gameSize.MEDIUM :
					folder = "mgame";
					break;
				case gameSize.BIG :
					folder = "bgame";
					break;
				default :
					folder = "";
					break;
			}
			switch(box.status)
			{ 
				case mineStatus.FREE:
					ShowHeaderImage(9);
					updateFlaggedCount(1);

					tmp = loadPicture(9, folder);

					box.Add(tmp);
					box.status = mineStatus.FLAGGED;
		
					box.ShowAll();
					break;
				case mineStatus.FLAGGED:
					ShowHeaderImage(10);
					// Moving from flagged to unknown lowers the count, so unknown marks are not
					// counted as flags.
					updateFlaggedCount(-1);

					// The flag image is the button's only child; it must be removed before the new
					// image is added.
					box.Child.Destroy();
					tmp = loadPicture(10, folder);
					
					box.Add(tmp);
					box.status = mineStatus.UNKNOWN;

					box.ShowAll();
					break;

				case mineStatus.UNKNOWN:
					ShowHeaderImage(0);
					box.Child.Destroy();

					box.status = mineStatus.FREE;
					box.ShowAll();
					break;
			}
		}

		/// Restart game after ingame menu appears
		private void restartBtn_Clicked(object obj, EventArgs args) {
			foreach(Widget tmpW in win) {
				tmpW.Destroy();
			}

			// The map must be cleared, because placeMine increments neighbour counts on top of
			// existing values.
			for(int i=0; i < tableRowCount; i++) {
				for(int j=0; j < tableColCount; j++) {
					mineMap[i,j].data = 0;
					mineMap[i,j].isOpen = false;
				}
			}

			header = new Gtk.Fixed();
			header.SetSizeRequest(240,20);

			imgbox = new Gtk.Fixed();
			imgbox.SetSizeRequest(20,20);

			/// Message for showing mine number
			Label hLabel = new Label(headerMessage + ", Flagged Mine:0");

			/// Exit button
			Button exbtn = new Button("X");
			exbtn.SetSizeRequest(60,20);

			exbtn.Clicked += new EventHandler(ExitBtn_Clicked);

			header.Put(hLabel,5,4);
			header.Put(imgbox,155,0);
			header.Put(exbtn,180,0);

			// The old buttons are destroyed here; the restart creates a new btnAry, and
			// getBoxByPos reads from it.
			mapTable.Destroy();

			flagcount = 0;
			boxcount = tableRowCount*tableColCount;

			mapTable = CreateTable((uint)tableRowCount,(uint)tableColCount);
			mapTable.SetSizeRequest(240,240);

			// fillMineMap runs after CreateTable and after boxcount is reset, so the counters
			// match the new board.
			fillMineMap(this.gameSize);

			win.Add(header);
			win.Add(mapTable);
			win.ShowAll();
		}

		/// Clicked the exit button
		private void ExitBtn_Clicked(object sender, EventArgs e) {
			ingameMenu(YOU_LEFT_MSG, default(Gdk.Color));
		}

		/// Return to main menu
		private void back_Clicked(object obj, EventArgs args) {
			((gameMenu)_parent).recreateMenu();
		}
		private void timerFunction(mineBox box) {
			// If the release came first, isButtonReleased is already true and the long press is
			// ignored.
			if(!isButtonReleased) {
				RightAction(ref box);
				isButtonReleased = true;
			}
		}

		/// Mouse event handler when the mouse is pressed
		/// Since the signal is duplicated, do workaround by time and pressed button.
		[GLib.ConnectBefore]
		private void btn_pressed(object obj, ButtonPressEventArgs args) {
			/// Workaround code
			/// Calc diff between eventTime and pressTime. If it's lower than threshold,
			/// then the event is designated to duplicated signal.
			uint eventTime = args.Event.Time;
			// Unsigned subtraction, so a timestamp older than pressTime wraps to a large value and
			// counts as a new press.
			if(eventTime - pressTime < CLICK_THRESHOLD) {
				isValidPress = false;
			/// If it's valid, put a time event to recognize the button is long pressed event or not.
			} else {
				// Only presses at least CLICK_THRESHOLD apart are handled, e.g. presses at 1000
				// and 1200 msec give a gap of 200 and the second is dropped.
				isValidPress = true;
				pressTime = eventTime;

				/// Assign
				if(!isValidPress) return;
				// isButtonReleased stays false until a release or the long-press timer consumes
				// this press, so a second press in between is ignored.
				if(isButtonReleased) {
					isButtonReleased = false;
					// Only the left button arms the long-press timer; if it fires before release,
					// the press becomes a right action and the release is ignored.
					if(args.Event.Button == 1) {
						mineBox tmp = (mineBox)obj;
						// Returning false from the callback makes GLib run it once and then remove
						// the timeout.
						gameTimerID = GLib.Timeout.Add(MINWAITTIME, delegate {
							timerFunction(tmp);
							return false;
						});
					}
				}
			}
		}
		
		/// Ordinary mouse pointer button releasing event
		///	20130902	workaround with status variable(isButtonReleased)
		///			because of double signal
		///
		/// Remember!! This function is called twice, because of the mouse pointer
		///		binded again when it exits from the main table
		///		button release event and exit.
		[GLib.ConnectBefore]
		private void btn_released(object obj, ButtonReleaseEventArgs args) {
			foreach (Widget tmpW in imgbox)
				tmpW.Destroy();

			// Release handling runs at most once per accepted press, because the handler can fire
			// twice for one release.
			if(!isButtonReleased) {
				isButtonReleased = true;

				mineBox b = (mineBox)obj;
				switch(args.Event.Button) {
					case 1 : /// left button 
						LeftAction(ref b);
						break;
					case 3 : /// right button
						RightAction(ref b);
						break;
				}
			}
		}

		/// Ingame-menu exit event handler
		/// This function is called when the user clicked 'EXIT' menu
		private void Exit_Game(object obj, EventArgs args) {
			((gameMenu)_parent).ExitQuestion();
		}

		/// Return main window component for main loop
		///	\return	main window
		public Gtk.VBox getMap() {
			return win;
		}
	}
}
