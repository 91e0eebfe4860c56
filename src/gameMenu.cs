using Gtk;
using System;

namespace JalbeTro {
	class gameMenu {

		private const string EASY_LBL = "Easy";
		private const string MEDIUM_LBL = "Medium";
		private const string HARD_LBL = "Hard";
		private const string EXIT_LBL = "EXIT";
		private const string YOU_LOST_MSG = "Too bad...\nYou stepped on a mine!";
		private const string EXIT_QUESTION = "Are you sure to exit?";

		/// Window that is a parent-box of all other components 
		private Gtk.Window win;

		/// main menu
		private Gtk.Table menuLayout;
		private Gtk.Button[] btnAry;

		/// constructor 
		public gameMenu() {
		/// 1. init application
			Gtk.Application.Init();

		/// 2. create main menu
			win = new Gtk.Window("MAIN MENU");

			// Four rows by three columns; the buttons use only the middle column, which centres
			// them.
			menuLayout = new Gtk.Table(4,3,true);
			btnAry = new Gtk.Button[4];

			btnAry[0] = new Gtk.Button(EASY_LBL);
			btnAry[1] = new Gtk.Button(MEDIUM_LBL);
			btnAry[2] = new Gtk.Button(HARD_LBL);
			btnAry[3] = new Gtk.Button(EXIT_LBL);

			btnAry[0].Clicked += new EventHandler(Menu_Clicked);
			btnAry[1].Clicked += new EventHandler(Menu_Clicked);
			btnAry[2].Clicked += new EventHandler(Menu_Clicked);
			btnAry[3].Clicked += new EventHandler(Exit_Clicked);

			menuLayout.Attach(btnAry[0],1,2,0,1);
			menuLayout.Attach(btnAry[1],1,2,1,2);
			menuLayout.Attach(btnAry[2],1,2,2,3);
			menuLayout.Attach(btnAry[3],1,2,3,4);

			win.Resizable = false;	
			win.WidthRequest = 240;
			win.HeightRequest = 260;

			win.DeleteEvent += new DeleteEventHandler(Window_DeleteEvent);

			menuLayout.SetSizeRequest(240, 260);
			win.Add(menuLayout);
			win.ShowAll();

		/// 3. main loop
			Gtk.Application.Run();
		}

		/// recreate menu when the user clicked 'return' button
		public void recreateMenu() {
			// win.Child is the current game VBox; the menu table is kept and attached again, not
			// rebuilt.
			win.Remove(win.Child);
			win.Add(menuLayout);
			win.ShowAll();
		}

		/// Show the game-over dialog box
		public void GameOverMessage() {
			MessageDialog md = new MessageDialog(win,DialogFlags.DestroyWithParent, MessageType.Error, ButtonsType.Ok, YOU_LOST_MSG);

			md.Run();
			md.Destroy();
		}
		
		/// Show the exit game dialog box
		public void ExitQuestion() {
			MessageDialog me = new MessageDialog(win,DialogFlags.DestroyWithParent, MessageType.Question, ButtonsType.YesNo, EXIT_QUESTION);
			ResponseType ret;
			// Run blocks until the user answers; Yes ends the GTK main loop.
			ret = (ResponseType)me.Run();
			if(ret == ResponseType.Yes) {
				Application.Quit();
			} else {
				me.Destroy();
			}
		}

		/// event handler when main menu is clicked
		private void Menu_Clicked(object obj, EventArgs args)  {
			Button b = (Button)obj;
			JalbeTro tmp;

			// The choice is matched by the button label, so the label constants must stay unique.
			switch(b.Label) {
				case EASY_LBL:
					tmp = new JalbeTro(gameSize.SMALL, this);
					break;
				case MEDIUM_LBL:
					tmp = new JalbeTro(gameSize.MEDIUM, this);
					break;
				case HARD_LBL:
					tmp = new JalbeTro(gameSize.BIG, this);
					break;
				default:
					tmp = new JalbeTro(gameSize.SMALL, this);
					break;
			}
			win.Remove(menuLayout);
			win.Add(tmp.getMap());
		}

		/// event handler when exit button is clicked
		private void Exit_Clicked(object obj, EventArgs args) {
			ExitQuestion();
		}

		/// event handler when the window is closed; keeps the window if the user declines
		private void Window_DeleteEvent(object obj, DeleteEventArgs args) {
			ExitQuestion();
			// Setting RetVal to true stops the default close; the window closes only when
			// ExitQuestion quits.
			args.RetVal = true;
		}
	}
}
