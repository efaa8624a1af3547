/*
 * Runs a telnet session inside a Card and shows its output. OpenSession builds a TelnetV2 from
 * HostName, which is a host with an optional ":port" and defaults to port 23. A 20 ms UI timer
 * calls TryPoll, which reads up to 100 received chunks and folds each into historyText through
 * SetHistoryText. The timer then redraws the text box when dataAvailable is set. Whole leading
 * lines that overflow the history cap, and the full history on Clear, move into a logging buffer
 * shown on the second tab. Scripts drive the card by name through SetValue, SetEvent and the two
 * GetValue overloads.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LORREVEX.Forms;
using LORREVEX.Framework.Controls;
using LORREVEX.Framework.Forms;
using LORREVEX.Framework.Interface;
using LORREVEX.Framework.Options;
using LORREVEX.Framework.Tools;
using LORREVEX.Options;

#endregion

namespace LORREVEX.Forms
{
	public class Terminal : LORREVEX.Framework.Forms.Card
	{
		public enum ControlEvents
		{
			Open,
			Close,
			Clear,
			UpdateHistory,
			CLearLogging
		}

		public enum WriteValues
		{
			Write,
			HostName,
			HistoryBufferSize,
			SaveLogging
		}

		public enum ReadValues
		{
			Read,
			History,
			HistoryEnd,
			CheckHistoryEnd,
			DataAvailable,
			BytesAvailable,
			GetLogging
		}

		/// <summary>
		/// Shared with the base Card. SetHostName changes HostName and SetValue changes
		/// SendTermination, so both edits reach the options object itself.
		/// </summary>
		private readonly LORREVEX.Options.TerminalOptions terminalOptions;
		/// <summary>
		/// Holds lines pushed out of historyText and whole histories moved by Clear. AddLogging
		/// caps it at max(20000, maxHistoryLength) characters by dropping its own oldest lines.
		/// </summary>
		private readonly StringBuilder logging = new StringBuilder();
		/// <summary>
		/// SetHistoryText sets this and a redraw clears it. UpdateHistoryTimerTick only refreshes
		/// the history box while it is true.
		/// </summary>
		private bool dataAvailable;
		/// <summary>
		/// Clear replaces this with a new instance instead of emptying it.
		/// </summary>
		private StringBuilder historyText = new StringBuilder();
		private bool isOpen;
		/// <summary>
		/// Character cap for historyText. TruncHistory trims only at line breaks, so a buffer with
		/// no line break can stay above it.
		/// </summary>
		private int maxHistoryLength = 20000;
		/// <summary>
		/// Set in OpenSession when the configured password is non-empty. Cleared after the password
		/// is sent once.
		/// </summary>
		private bool passwordToSend;
		private LORREVEX.Framework.Tools.TelnetV2 telnet;
		/// <summary>
		/// Set in OpenSession when the configured user is non-empty. Cleared after the user name is
		/// sent once.
		/// </summary>
		private bool userToSend;
		private string readToKeyword;
		/// <summary>
		/// True when the Keyword value came with the "ignorefirst" attribute. readHistoryToKeyword
		/// then waits for two occurrences.
		/// </summary>
		private bool readToKeywordIgnoreFirst;
		/// <summary>
		/// Compared against the difference of two Environment.TickCount readings, so the unit is
		/// milliseconds.
		/// </summary>
		private long readToKeywordTimeout = 3000; //ms
		private LORREVEX.Framework.Controls.LORREVEXTextBox historyTextBox;
		private LORREVEX.Framework.Controls.LORREVEXButton clearButton;
		private LORREVEX.Framework.Controls.LORREVEXButton closeButton;
		private LORREVEX.Framework.Controls.LORREVEXButton openButton;
		private System.Windows.Forms.Timer autoOpenTimer;
		/// <summary>
		/// The designer enables this at a 20 ms interval, so polling starts as soon as the controls
		/// are built, whether or not a session exists.
		/// </summary>
		private System.Windows.Forms.Timer updateHistoryTimer;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage currentHistoryTabPage;
		private System.Windows.Forms.TabPage tabPage2;
		private LORREVEX.Framework.Controls.LORREVEXTextBox loggingTextBox;
		private LORREVEXRememberingComboBox inputLorrevexRememberingComboBox;

		public Terminal ()
		{
			// Builds only the controls. No options are set and the auto-open timer is not started.
			InitializeComponent ();
		}

		public Terminal (Logger logger, Trace trace, TerminalOptions terminalOptions,
		                 LORREVEXRememberingComboBoxOptions lorrevexRememberingComboBoxOptions)
			: base(logger, trace, "Terminal", terminalOptions)
		{
			this.terminalOptions = terminalOptions;
			// InitializeComponent must run before the next two steps, because it creates the combo
			// box and the timer they use.
			InitializeComponent ();
			this.inputLorrevexRememberingComboBox.SetOptions(lorrevexRememberingComboBoxOptions);
			if (terminalOptions.AutoOpen) {
				// autoOpenTimer fires after 1000 ms. TimerTick stops it first, so auto-open is
				// tried only once.
				this.autoOpenTimer.Start ();
			}
		}

		// returns true if end of history contains end
		public bool CheckHistoryEnd (string end)
		{
			// Worked example: history "login: \r\n" with end "login:" trims to "login:", and its
			// last 6 characters match. If the trimmed text is shorter than end, an empty string is
			// compared, which gives false unless end is empty.
			int patternLength = end.Length;
			string receivedText = this.historyText.ToString ();
			receivedText = receivedText.TrimEnd ('\r', '\n', '\t', ' ');
			string indexedText = receivedText.Length >= patternLength ? receivedText.Substring (receivedText.Length - patternLength) : string.Empty;
			return indexedText == end;
		}

		public void Clear ()
		{
			// The whole history moves into logging first, so cleared text stays visible on the
			// Logging tab.
			AddLogging(this.historyText);
			this.historyText = new StringBuilder();
			// Passing an empty string still sets dataAvailable, so the next timer tick redraws the
			// now-empty box.
			this.SetHistoryText(string.Empty);
		}

		public void CloseSession ()
		{
			// isOpen is left true here, so the next CheckConnected sees a dropped connection and
			// prints "Disconnected".
			if (this.telnet != null && this.telnet.Connected) {
				this.telnet.Close ();
			}
		}

		public override void Deinitialize ()
		{
			// Closes the session before the base teardown runs.
			this.TryClose ();
			base.Deinitialize ();
		}

		public string GetHistory ()
		{
			return this.historyText.ToString ();
		}

		public string GetLogging()
		{
			return this.logging.ToString();
		}

		public string GetHistory (int count)
		{
			string history = this.historyText.ToString ();
			// Returns the last count characters, or an empty string when the history is shorter
			// than count. For example, history "abc" with count 5 gives "", not "abc".
			return history.Length >= count ? history.Substring (history.Length - count) : string.Empty;
		}

		public void OpenSession ()
		{
			// Clearing first moves the previous session's text into logging.
			this.Clear ();
			if (this.telnet != null) {
				this.telnet.Disconnect ();
			}
			// Waits a single 100 ms for the old connection to drop. If it is still up, the code
			// only logs this and goes on to reconnect.
			if (this.telnet != null && this.telnet.Connected) {
				System.Threading.Thread.Sleep (100);
			}
			if (this.telnet != null && this.telnet.Connected) {
				this.Logger.Log (this.GetType().ToString(), LogLevel.Info, "Disconnect failed to " + this.terminalOptions.HostName);
			}
			// Decides whether the login and password prompts get an automatic reply in TryPoll.
			this.userToSend = this.terminalOptions.User != string.Empty;
			this.passwordToSend = this.terminalOptions.Password != string.Empty;
			// The split allows at most two parts. "host:2323" gives host and port "2323". "host"
			// leaves port "23". "host:a:b" gives port "a:b". The port is passed on as a string.
			string[] hostNameAndPort = this.terminalOptions.HostName.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string hostName = hostNameAndPort[0];
			string port = hostNameAndPort.Length > 1 ? hostNameAndPort[1] : "23";
			this.telnet = new LORREVEX.Framework.Tools.TelnetV2 {
				Hostname = hostName,
				Port = port
			};
			this.telnet.Connect ();
			// isOpen becomes true only after a successful connect. CheckConnected relies on it to
			// report a later drop.
			if (this.telnet.Connected) {
				this.Logger.Log (this.GetType().ToString(), LogLevel.Info, "Connected to " + this.terminalOptions.HostName);
				this.isOpen = true;
			} else {
				// On failure the message is added to the history, not placed in a dialog.
				this.SetHistoryText ("Connect timeout...");
				this.Logger.Log(this.GetType().ToString(), LogLevel.Info, "Connected timeout... (" + this.terminalOptions.HostName + ")");
			}
		}

		public void Send (string value)
		{
			// Without a connected session the text is dropped silently.
			if (this.telnet == null) return;
			if (!this.telnet.Connected)return;
			string end = string.Empty;
			// Any value other than "CRLF" or "CR" falls to LF, including a value SetValue never
			// checked.
			switch (this.terminalOptions.SendTermination) {
				case "CRLF":
					end = this.telnet.CRLF;
					break;
				case "CR":
					end = this.telnet.CR;
					break;
				default:
					end = this.telnet.LF;
					break;
			}
			this.telnet.Send (value + end);
		}

		public void SetHistoryBufferSize (int value)
		{
			this.maxHistoryLength = value;
			// Passing an empty string applies the new cap at once. Any lines trimmed off go to
			// logging, and a redraw is flagged.
			this.SetHistoryText (string.Empty);
		}

		public void SetHostName (string value)
		{
			// The new host takes effect only on the next OpenSession.
			this.CloseSession ();
			this.terminalOptions.HostName = value;
		}

		public void SaveLogging (string value)
		{
			string logging = GetLogging();
			// WriteAllText replaces any existing file at that path.
			System.IO.File.WriteAllText(value, logging);
		}

		public void ClearLogging ()
		{
			// The field is readonly, so the buffer is emptied in place instead of replaced.
			logging.Remove(0, logging.Length);
			this.loggingTextBox.Text = string.Empty;
		}

		#region Private Methods

		private static void UpdateHistory (LORREVEXTextBox textBox, StringBuilder buffer)
		{
			textBox.SuspendLayout ();
			string newValue = buffer.ToString ();
		    // Copies the whole buffer each time, then puts the caret on the last character and
		    // scrolls so the newest text shows.
		    textBox.Text = newValue;
		    // Skipped for empty text because Length - 1 would be -1.
		    if (!string.IsNullOrEmpty(newValue))
		    {
		        textBox.SelectionStart = textBox.Text.Length - 1;
		        textBox.ScrollToCaret();
		    }
			textBox.ResumeLayout ();
		}

		private void AddLogging (StringBuilder value)
		{
			this.logging.Append (value);
			// The cap is at least 20000 even when the history cap is smaller. addLogging is false
			// here so trimmed logging lines are dropped instead of feeding AddLogging again.
			TruncHistory (this.logging, Math.Max(20000, maxHistoryLength), false);
			UpdateHistory (this.loggingTextBox, this.logging);
		}

		private void ClearButtonClick (object sender, EventArgs e)
		{
			this.Clear ();
		}

		private void CloseButtonClick (object sender, EventArgs e)
		{
			this.TryClose ();
		}

        private void CheckConnected()
		{
			// A drop is recognized when isOpen is still true but Connected has gone false. This
			// also covers CloseSession, which leaves isOpen set.
			if (this.telnet != null && this.isOpen && !this.telnet.Connected) {
			    try
			    {
			        // Invoke runs the logging and history update on the UI thread.
			        Invoke(new VoidDelegate(() => this.Logger.Log(this.GetType().ToString(), LogLevel.Info,
			                                                      "Disconnected from " + this.terminalOptions.HostName)));
			        Invoke(new VoidDelegate(() => this.SetHistoryText(Environment.NewLine + Environment.NewLine +
			                                                         "Disconnected" + Environment.NewLine + Environment.NewLine)));
			    }
			    finally
			    {
			        // Clearing isOpen in finally means the disconnect is reported only once, even
			        // if Invoke throws.
			        this.isOpen = false;
			    }
			}
		}

		private void InputTextBoxKeyPress (object sender, KeyPressEventArgs e)
		{
			char c = e.KeyChar;
			// Other keys only edit the input.
			if (c != (char)Keys.Enter) return;
			// (char)Keys.Enter is the carriage-return character. The input is cleared after
			// sending, whether or not Send succeeded.
			this.TrySend ();
			this.inputLorrevexRememberingComboBox.Text = string.Empty;
		}

		private void OpenButtonClick (object sender, EventArgs e)
		{
			TryOpen ();
		}

		private void TryPoll ()
		{
			try {
				if (this.telnet != null && this.telnet.Connected) {
					// At most 100 reads per call keep one timer tick from running unbounded. A
					// null result means nothing more is waiting.
					for (int i = 0; i < 100; i++) {
						string receivedText = this.telnet.Receive ();
						if (receivedText == null) {
							break;
						}
						this.SetHistoryText (receivedText);

						// The password prompt is ignored until the user name is sent. If one chunk
						// holds both prompts, only the user is sent, and the password needs
						// "password:" in a later chunk. Each match looks inside one chunk only,
						// case-insensitively, so a prompt split across two chunks is not seen.
						if (this.userToSend) {
							if (receivedText.IndexOf ("login:", StringComparison.CurrentCultureIgnoreCase) >= 0) {
								this.Send (this.terminalOptions.User);
								this.userToSend = false;
							}
						}
						else if (this.passwordToSend) {
							if (receivedText.IndexOf ("password:", StringComparison.CurrentCultureIgnoreCase) >= 0) {
								this.Send (this.terminalOptions.Password);
								this.passwordToSend = false;
							}
						}
					}
				}
			}
			catch (Exception ex) {
				this.Invoke(new VoidDelegate(() => this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex)));
				this.Invoke(new VoidDelegate(() => this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace)));
			}
			// Kept in its own try so the disconnect check still runs after a receive error.
			try {
				this.CheckConnected ();
			}
			catch (Exception ex) {
				this.Invoke(new VoidDelegate(() => this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex)));
				this.Invoke(new VoidDelegate(() => this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace)));
			}
		}

		private bool readHistoryToKeyword ()
		{
			// A Keyword value must be set through SetValue first.
			if (string.IsNullOrEmpty(this.readToKeyword)) {
				throw new Exception ("No keyword defined");
			}
			int tickCounter = Environment.TickCount;
			string received;
			do {
				// This loop blocks the UI thread, so it polls and redraws itself.
				// historyTextBox.Update forces the paint that the timer cannot do meanwhile.
				this.TryPoll ();
				UpdateHistory (this.historyTextBox, this.historyText);
				this.dataAvailable = false;
				this.historyTextBox.Update ();
				received = this.GetHistory ();
				int nowTicks = Environment.TickCount;
				// The timeout check comes before the keyword test. A keyword that arrives in the
				// pass where time runs out still returns false.
				if (nowTicks - tickCounter > this.readToKeywordTimeout) {
					return false;
				}
				System.Threading.Thread.Sleep (10);
			} while (!received.Contains (this.readToKeyword) || (readToKeywordIgnoreFirst && !containsKeywordTwice(received)));
			return true;
		}

		private bool containsKeywordTwice(string history)
		{
			if (!history.Contains(readToKeyword)) {
				return false;
			}
			var firstIndexOf = history.IndexOf(readToKeyword);
			// The first index differs from the last when there are at least two occurrences.
			// Overlaps count: keyword "aa" in "aaa" gives indexes 0 and 1.
			return firstIndexOf != history.LastIndexOf(readToKeyword) && firstIndexOf != -1;
		}

		private void SetHistoryText (IEnumerable<char> text)
		{
            foreach (char c in text) {
			    // A backspace removes the last character already in the buffer, which can belong
			    // to an earlier chunk. On an empty buffer it does nothing.
			    if (c == '\x08') {
			        if (this.historyText.Length > 0)
			        {
			            this.historyText.Remove(this.historyText.Length - 1, 1);
			        }
			    }
                else
			    {
                    this.historyText.Append(c);
                }
			}
			// CR LF pairs go first, so the LF CR rule can't match across two of them (a blank line).
			this.historyText.Replace("\r\n", "\n");
			this.historyText.Replace("\n\r", "\n");
			// Once CR LF and LF CR are folded to LF, every LF becomes Environment.NewLine. The
			// Replace calls scan the whole buffer on every call, not just the new chunk.
			this.historyText.Replace("\n", Environment.NewLine);
            // CR NUL and lone NUL characters also become line breaks.
            this.historyText.Replace("\r\0", Environment.NewLine);
            this.historyText.Replace("\0", Environment.NewLine);
			// Removes these three escape sequences exactly as written. Other escape sequences stay
			// in the text.
			this.historyText.Replace("\x01B[0m", "");
			this.historyText.Replace("\x01B[01;34m", "");
			this.historyText.Replace("\x01B[m", "");
			// Lines cut from the front are passed to AddLogging.
			TruncHistory (this.historyText, this.maxHistoryLength, true);
		    this.dataAvailable = true;
		}

		private void TimerTick (object sender, EventArgs e)
		{
			// Stopped before trying, so a failed open is not retried by this timer.
			this.autoOpenTimer.Stop ();
			TryOpen ();
		}

		private void TruncHistory (StringBuilder buffer, int length, bool addLogging)
		{
			// Removes whole leading lines until the buffer fits. Example: with length 10,
			// "abc\r\ndefghijkl" (14 characters) loses "abc\r\n" and keeps 9. With no line break
			// left, the loop stops even when still over the cap.
			while (buffer.Length > length) {
				int newLine = buffer.ToString ().IndexOf (Environment.NewLine);
				if (newLine >= 0) {
					int index = newLine + Environment.NewLine.Length;
					// Copies the leading line out before removing it, so history trimming keeps
					// the text in logging.
					if (addLogging) {
						char[] c = new char[index];
						buffer.CopyTo (0, c, 0, index);
						StringBuilder sb = new StringBuilder ();
						sb.Append (c);
						this.AddLogging (sb);
					}
					buffer.Remove (0, index);
				}
				else {
					break;
				}
			}
		}

		private void TryClose ()
		{
			try {
				// The button and Deinitialize paths log exceptions instead of throwing. SetEvent
				// calls CloseSession directly, so errors there reach the caller.
				this.CloseSession ();
			}
			catch (Exception ex) {
				this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex);
				this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
			}
		}

		private void TryOpen ()
		{
			try {
				// The button and auto-open paths log exceptions. SetEvent "Open" calls OpenSession
				// directly and can throw.
				this.OpenSession ();
			}
			catch (Exception ex) {
				this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex);
				this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
			}
		}

		private void TrySend ()
		{
			try {
				this.Send (inputLorrevexRememberingComboBox.Text);
			}
			catch (Exception ex) {
				this.Logger.Log(this.GetType().ToString(), LogLevel.Error, ex);
				this.Logger.Log(this.GetType().ToString(), LogLevel.ErrorTrace, ex.StackTrace);
			}
		}

		private void UpdateHistoryTimerTick (object sender, EventArgs e)
		{
			// TryPoll catches its own errors, so the redraw below still runs.
			this.TryPoll ();
			try {
				if (this.dataAvailable) {
					UpdateHistory (this.historyTextBox, this.historyText);
					this.dataAvailable = false;
				}
			}
			catch (Exception ex) {
				this.Invoke (new VoidDelegate (() => this.Logger.Log(this.GetType ().ToString (), LogLevel.Error, ex)));
				this.Invoke (new VoidDelegate (() => this.Logger.Log(this.GetType ().ToString (), LogLevel.ErrorTrace, ex.StackTrace)));
			}
		}

		#endregion
        
        #region Virtual Interface Methods
        #region Virtual Interface Methods - SetValue

        public override int SetValue(string name, string value, bool query, bool store)
        {
            int rc = 0;
            // name is passed by ref and may change. The switch uses the value after the call, and
            // attribute holds the extra part that Keyword reads.
            string attribute = Card.GetAttribute(ref name);
            switch (name)
            {
                case "Keyword":
                    // Each handled name adds 1, so the result is 1 for a known name and 0 for an
                    // unknown one. When query is true, only the name is checked.
                    rc++;
                    if (!query)
                    {
                        this.readToKeyword = value;
                        // The attribute is compared case-insensitively, so "IgnoreFirst" also
                        // counts.
                        this.readToKeywordIgnoreFirst = string.IsNullOrEmpty(attribute) ? false : attribute.ToLower() == "ignorefirst";
                    }
                    break;

                case "KeywordTimeout":
                    rc++;
                    if (!query)
                    {
                        // Convert.ToInt64 throws on text that is not a number.
                        this.readToKeywordTimeout = Convert.ToInt64(value);
                    }
                    break;

                case "EndOfString":
                    rc++;
                    if (!query)
                    {
                        // Upper-casing first lets "crlf" pass. Anything other than the three forms
                        // throws.
                        value = value.ToUpper();
                        if (value != "CR" && value != "CRLF" && value != "LF")
                        {
                            throw new Exception("Wrong argument");
                        }
                        this.terminalOptions.SendTermination = value;
                    }
                    break;

                case "Write":
                    rc++;
                    if (!query)
                    {
                        this.Send(value);
                    }

                    break;

                case "HostName":
                    rc++;
                    if (!query)
                    {
                        this.SetHostName(value);
                    }

                    break;

                case "HistoryBufferSize":
                    rc++;
                    if (!query)
                    {
                        this.SetHistoryBufferSize(Convert.ToInt32(value));
                    }

                    break;
                case "SaveLogging":
                    rc++;
                    if (!query)
                    {
                        this.SaveLogging(value);
                    }
                    break;
            }

            return rc;
        }

        #endregion Virtual Interface Methods - SetValue

        #region Virtual Interface Methods - SetEvent

        public override int SetEvent(string name, bool query, bool store)
        {
            int rc = 0;

            switch (name)
            {
                case "Open":
                    rc++;
                    if (!query)
                    {
                        // Called without TryOpen, so connection errors go to the script.
                        this.OpenSession();
                    }

                    break;

                case "Close":
                    rc++;
                    if (!query)
                    {
                        this.CloseSession();
                    }

                    break;

                case "Clear":
                    rc++;
                    if (!query)
                    {
                        this.Clear();
                    }

                    break;

                case "UpdateHistory":
                    rc++;
                    if (!query)
                    {
                        // Polls and redraws at once instead of waiting for the next timer tick.
                        this.TryPoll();
                        UpdateHistory(this.historyTextBox, this.historyText);
                    }

                    break;
                case "ClearLogging":
                    rc++;
                    if (!query)
                    {
                        this.ClearLogging();
                    }
                    break;
            }

            return rc;
        }

        #endregion Virtual Interface Methods - SetEvent

        #region Virtual Interface Methods - GetValue

        public override int GetValue(string name, out string value, bool query, bool stored)
        {
            int rc = 0;
            value = string.Empty;
            string attribute = Card.GetAttribute(ref name);

            switch (name)
            {
                case "Keyword":
                    rc++;
                    if (!query)
                    {
                        value = this.readToKeyword;
                    }

                    break;

                case "Read":
                    rc++;
                    if (!query)
                    {
                        // Returns the history and then clears it, which also moves it into
                        // logging.
                        value = this.GetHistory();
                        this.Clear();
                    }

                    break;

                case "History":
                    rc++;
                    if (!query)
                    {
                        value = this.GetHistory();
                    }

                    break;

                case "GetLogging":
                    rc++;
                    if (!query)
                    {
                        value = this.GetLogging();
                    }

                    break;

                case "HistoryEnd":
                    rc++;
                    if (!query)
                    {
                        // The attribute gives the character count. A shorter history returns an
                        // empty string.
                        value = this.GetHistory(Convert.ToInt32(attribute));
                    }

                    break;

                case "EndOfString":
                    rc++;
                    if (!query)
                    {
                        value = this.terminalOptions.SendTermination;
                    }

                    break;
            }

            return rc;
        }

        #endregion Virtual Interface Methods - GetValue

        #region Virtual Interface Methods - GetValue

        public override int GetValue(string name, out double value, bool query, bool stored)
        {
            int rc = 0;
            // The value stays -999999999 when query is true or the name is unknown.
            value = -999999999;
            string attribute = Card.GetAttribute(ref name);

            switch (name)
            {
                case "ReadToKeyword":
                    rc++;
                    if (!query)
                    {
                        // Blocks until the keyword is seen (1) or the timeout passes (0).
                        value = this.readHistoryToKeyword() ? 1 : 0;
                    }
                    break;

                case "KeywordTimeout":
                    rc++;
                    if (!query)
                    {
                        value = this.readToKeywordTimeout;
                    }
                    break;

                case "CheckHistoryEnd":
                    rc++;
                    if (!query)
                    {
                        // The attribute is the text to match at the trimmed end of the history.
                        value = this.CheckHistoryEnd(attribute) ? 1 : 0;
                    }

                    break;

                case "DataAvailable":
                    rc++;
                    if (!query)
                    {
                        // Reports whether any history exists. It does not read the dataAvailable
                        // flag.
                        value = this.historyText.Length > 0 ? 1 : 0;
                    }

                    break;

                case "BytesAvailable":
                    rc++;
                    if (!query)
                    {
                        value = this.historyText.Length;
                    }

                    break;

                case "IsOpen":
                    rc++;
                    if (!query)
                    {
                        value = this.isOpen ? 1 : 0;
                    }

                    break;
            }

            return rc;
        }

        #endregion Virtual Interface Methods - GetValue

        public override void RegisterVirtualInterface()
        {
            // These strings must match the case labels in SetValue, SetEvent and GetValue exactly.
            // Literals are used where no enum member has the same spelling.
            base.RegisterVirtualInterface();

            // ControlEvents
            this.RegisterVirtualInterfaceName(ControlEvents.Open.ToString());
            this.RegisterVirtualInterfaceName(ControlEvents.Close.ToString());
            this.RegisterVirtualInterfaceName(ControlEvents.Clear.ToString());
            this.RegisterVirtualInterfaceName(ControlEvents.UpdateHistory.ToString());
            this.RegisterVirtualInterfaceName("ClearLogging");

            // WriteValues
            this.RegisterVirtualInterfaceName("Keyword");
            this.RegisterVirtualInterfaceName("KeywordTimeout");
            this.RegisterVirtualInterfaceName("EndOfString");
            this.RegisterVirtualInterfaceName(WriteValues.Write.ToString());
            this.RegisterVirtualInterfaceName(WriteValues.HostName.ToString());
            this.RegisterVirtualInterfaceName(WriteValues.HistoryBufferSize.ToString());
            this.RegisterVirtualInterfaceName(WriteValues.SaveLogging.ToString());

            // ReadValues
            this.RegisterVirtualInterfaceName(ReadValues.Read.ToString());
            this.RegisterVirtualInterfaceName(ReadValues.History.ToString());
            this.RegisterVirtualInterfaceName("ReadToKeyword");
            this.RegisterVirtualInterfaceName(ReadValues.HistoryEnd.ToString());
            this.RegisterVirtualInterfaceName(ReadValues.GetLogging.ToString());
            this.RegisterVirtualInterfaceName(ReadValues.CheckHistoryEnd.ToString());
            this.RegisterVirtualInterfaceName(ReadValues.DataAvailable.ToString());
            this.RegisterVirtualInterfaceName(ReadValues.BytesAvailable.ToString());
            this.RegisterVirtualInterfaceName("IsOpen");
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the two timers, so disposing it stops polling and auto-open.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only on an explicit Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.historyTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.clearButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.closeButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.openButton = new LORREVEX.Framework.Controls.LORREVEXButton();
            this.autoOpenTimer = new System.Windows.Forms.Timer(this.components);
            this.updateHistoryTimer = new System.Windows.Forms.Timer(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.currentHistoryTabPage = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.loggingTextBox = new LORREVEX.Framework.Controls.LORREVEXTextBox();
            this.inputLorrevexRememberingComboBox = new LORREVEXRememberingComboBox();
            this.tabControl.SuspendLayout();
            this.currentHistoryTabPage.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // historyTextBox
            // 
            this.historyTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.historyTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.historyTextBox.BackColor = System.Drawing.Color.Black;
            this.historyTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.historyTextBox.DoubleValue = ((double)(0));
            this.historyTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.historyTextBox.ForeColor = System.Drawing.Color.Lime;
            this.historyTextBox.Location = new System.Drawing.Point(3, 3);
            this.historyTextBox.Multiline = true;
            this.historyTextBox.Name = "historyTextBox";
            this.historyTextBox.Persistent = false;
            this.historyTextBox.ReadOnly = true;
            this.historyTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.historyTextBox.SetEvent = null;
            this.historyTextBox.SetString = null;
            this.historyTextBox.SetValue = null;
            this.historyTextBox.Size = new System.Drawing.Size(480, 220);
            this.historyTextBox.StringValue = null;
            this.historyTextBox.TabIndex = 0;
            this.historyTextBox.TabStop = false;
            this.historyTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.historyTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // clearButton
            // 
            this.clearButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.clearButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.clearButton.Condition = null;
            this.clearButton.DoubleValue = ((double)(0));
            this.clearButton.Location = new System.Drawing.Point(450, 268);
            this.clearButton.Name = "clearButton";
            this.clearButton.SetEvent = "";
            this.clearButton.SetString = "";
            this.clearButton.SetValue = "";
            this.clearButton.Size = new System.Drawing.Size(53, 23);
            this.clearButton.StringValue = "";
            this.clearButton.TabIndex = 2;
            this.clearButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.clearButton.Text = "Clear";
            this.clearButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.ClearButtonClick);
            // 
            // closeButton
            // 
            this.closeButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.closeButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Condition = null;
            this.closeButton.DoubleValue = ((double)(0));
            this.closeButton.Location = new System.Drawing.Point(391, 268);
            this.closeButton.Name = "closeButton";
            this.closeButton.SetEvent = "";
            this.closeButton.SetString = "";
            this.closeButton.SetValue = "";
            this.closeButton.Size = new System.Drawing.Size(53, 23);
            this.closeButton.StringValue = "";
            this.closeButton.TabIndex = 3;
            this.closeButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.closeButton.Text = "Close";
            this.closeButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.CloseButtonClick);
            // 
            // openButton
            // 
            this.openButton.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.openButton.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.openButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.openButton.Condition = null;
            this.openButton.DoubleValue = ((double)(0));
            this.openButton.Location = new System.Drawing.Point(332, 268);
            this.openButton.Name = "openButton";
            this.openButton.SetEvent = "";
            this.openButton.SetString = "";
            this.openButton.SetValue = "";
            this.openButton.Size = new System.Drawing.Size(53, 23);
            this.openButton.StringValue = "";
            this.openButton.TabIndex = 4;
            this.openButton.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.openButton.Text = "Open";
            this.openButton.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.openButton.UseVisualStyleBackColor = true;
            this.openButton.Click += new System.EventHandler(this.OpenButtonClick);
            // 
            // autoOpenTimer
            // 
            this.autoOpenTimer.Interval = 1000;
            this.autoOpenTimer.Tick += new System.EventHandler(this.TimerTick);
            // 
            // updateHistoryTimer
            // 
            this.updateHistoryTimer.Enabled = true;
            this.updateHistoryTimer.Interval = 20;
            this.updateHistoryTimer.Tick += new System.EventHandler(this.UpdateHistoryTimerTick);
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.currentHistoryTabPage);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Location = new System.Drawing.Point(9, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(494, 252);
            this.tabControl.TabIndex = 5;
            // 
            // currentHistoryTabPage
            // 
            this.currentHistoryTabPage.Controls.Add(this.historyTextBox);
            this.currentHistoryTabPage.Location = new System.Drawing.Point(4, 22);
            this.currentHistoryTabPage.Name = "currentHistoryTabPage";
            this.currentHistoryTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.currentHistoryTabPage.Size = new System.Drawing.Size(486, 226);
            this.currentHistoryTabPage.TabIndex = 0;
            this.currentHistoryTabPage.Text = "Current history buffer";
            this.currentHistoryTabPage.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.loggingTextBox);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(486, 226);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Logging";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // loggingTextBox
            // 
            this.loggingTextBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.loggingTextBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.loggingTextBox.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.loggingTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loggingTextBox.DoubleValue = ((double)(0));
            this.loggingTextBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.loggingTextBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
            this.loggingTextBox.Location = new System.Drawing.Point(3, 3);
            this.loggingTextBox.Multiline = true;
            this.loggingTextBox.Name = "loggingTextBox";
            this.loggingTextBox.Persistent = false;
            this.loggingTextBox.ReadOnly = true;
            this.loggingTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.loggingTextBox.SetEvent = null;
            this.loggingTextBox.SetString = null;
            this.loggingTextBox.SetValue = null;
            this.loggingTextBox.Size = new System.Drawing.Size(480, 220);
            this.loggingTextBox.StringValue = null;
            this.loggingTextBox.TabIndex = 1;
            this.loggingTextBox.TabStop = false;
            this.loggingTextBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.loggingTextBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            // 
            // inputLorrevexRememberingComboBox
            // 
            this.inputLorrevexRememberingComboBox.AllowedTestMode = LORREVEX.Framework.Options.TestMode.None;
            this.inputLorrevexRememberingComboBox.AllowedUserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.inputLorrevexRememberingComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right))));
            this.inputLorrevexRememberingComboBox.DoubleValue = ((double)(-1));
            this.inputLorrevexRememberingComboBox.Location = new System.Drawing.Point(9, 269);
            this.inputLorrevexRememberingComboBox.Name = "inputLorrevexRememberingComboBox";
            this.inputLorrevexRememberingComboBox.Persistent = false;
            this.inputLorrevexRememberingComboBox.SetEvent = null;
            this.inputLorrevexRememberingComboBox.SetString = null;
            this.inputLorrevexRememberingComboBox.SetValue = null;
            this.inputLorrevexRememberingComboBox.Size = new System.Drawing.Size(317, 21);
            this.inputLorrevexRememberingComboBox.StringValue = "";
            this.inputLorrevexRememberingComboBox.TabIndex = 6;
            this.inputLorrevexRememberingComboBox.TestMode = LORREVEX.Framework.Options.TestMode.None;
            this.inputLorrevexRememberingComboBox.UserLevel = LORREVEX.Framework.Options.UserLevel.Operator;
            this.inputLorrevexRememberingComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.InputTextBoxKeyPress);
            // 
            // Terminal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScroll = true;
            this.AutoScrollMinSize = new System.Drawing.Size(400, 300);
            this.ClientSize = new System.Drawing.Size(511, 302);
            this.Controls.Add(this.inputLorrevexRememberingComboBox);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.openButton);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.clearButton);
            this.Name = "Terminal";
            this.tabControl.ResumeLayout(false);
            this.currentHistoryTabPage.ResumeLayout(false);
            this.currentHistoryTabPage.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
