/*
 * Drives an on-screen keypad that builds a code of up to 20 characters and shows it in groups of
 * four. It wires the digit buttons, a backspace and a long-press clear, and keeps the raw
 * characters in enteredCode. After each change it reformats the display and shows a too-short
 * message until exactly 20 characters are held. The cursor view's offset counts display cells
 * including group spaces, so insert and delete convert it to a code index with p - p/5 and back
 * with roughly n + n/4. Long-pressing the cursor view offers to paste a 20-character code from the
 * clipboard.
 */
using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace QuaviRix
{
    public class CodeKeyboardHandler : AppCompatActivity
    {
        private const int maxCharacters = 20;
        private TextView codeDisplayTextView;
        private Android.Widget.TextView tooShortMsg;
        private BlinkingCursorTextView? blinkingCursorTextView;
        private StringBuilder enteredCode = new StringBuilder();
        /// <summary>
        /// The passed-in activity supplies the buttons, resources, UI thread and clipboard for
        /// every lookup here.
        /// </summary>
        private Activity activity;

        public CodeKeyboardHandler(Activity activity, TextView codeDisplayTextView, BlinkingCursorTextView blinkingCursorTextView)
        {
            this.activity = activity;
            this.codeDisplayTextView = codeDisplayTextView;
            this.blinkingCursorTextView = blinkingCursorTextView;

            tooShortMsg = activity.FindViewById<TextView>(Resource.Id.tooShortMsg);
            tooShortMsg.Text = "";
            tooShortMsg.SetTextColor(Color.Crimson);
            SetupButtons();
        }

        private void BlinkingCursorTextViewOnClick(object sender, EventArgs e)
        {
            // cursorState guards StartBlinking so repeated clicks do not post more blink
            // runnables.
            if (!blinkingCursorTextView.cursorState)
            {
                blinkingCursorTextView.StartBlinking();    
            }
        }
        
        private void BlinkingCursorTextViewOnLongClick(object sender, View.LongClickEventArgs e)
        {
            activity.RunOnUiThread(() =>
            {
                ShowPasteOption();
            });
        }
        
        private void SetupButtons()
        {
            blinkingCursorTextView.Click += BlinkingCursorTextViewOnClick;
            blinkingCursorTextView.Gravity = GravityFlags.Start;
            blinkingCursorTextView.LongClick += BlinkingCursorTextViewOnLongClick;

            for (int i = 0; i <= 9; i++)
            {
                // Buttons are found by the resource names button0 through button9, and each one
                // inserts the first character of its own label.
                int id = activity.Resources.GetIdentifier("button" + i, "id", activity.PackageName);
                Button button = activity.FindViewById<Button>(id);

                button.Click += (sender, e) =>
                {
                    // If the display was emptied while the buffer still holds characters, the
                    // buffer is discarded so typing starts a fresh code.
                    if ((enteredCode.Length > 0) && codeDisplayTextView.Text.Length == 0)
                    {
                        enteredCode = new StringBuilder();
                    }
                    
                    // Once 20 characters are held, further digit presses are ignored.
                    if (enteredCode.Length < maxCharacters)
                    {
                        InsertCharacter(button.Text.ToCharArray()[0]);
                    }
                };
            }

            var backbutton = activity.FindViewById<ImageButton>(Resource.Id.buttonBACKSPACE);
            if ((int) Build.VERSION.SdkInt > 21) // L_MR1=22
            {
                backbutton.LongClick += (sender, args) =>
                {
                    DeleteAllCharacters();
                    UpdateCodeDisplay();
                };
            }

            backbutton.Click += (sender, e) =>
            {
                // Same fresh-start rule as the digit buttons, so backspace on an emptied display
                // deletes nothing.
                if ((enteredCode.Length > 0) && codeDisplayTextView.Text.Length == 0)
                {
                    enteredCode = new StringBuilder();
                }
                
                if (enteredCode.Length > 0)
                {
                    // The new cursor is worked out from the display text before UpdateCodeDisplay
                    // refreshes it.
                    DeleteCharacterBeforeCursor();
                    UpdateCodeDisplay();
                }
            };
        }

        // This method assumes the enteredCode is already populated
        private void FormatEnteredCode()
        {
            int count = 0;
            StringBuilder formattedCode = new StringBuilder();
            string codeString = enteredCode.ToString();
            for (int i = 0; i < codeString.Length; i++)
            {
                char c = codeString[i];
                formattedCode.Append(c);
                count++;

                // A space follows every fourth character except the last: "12345678" shows as
                // "1234 5678", and 20 characters take 24 display cells.
                if ((count % 4 == 0) && (count < enteredCode.Length))
                {
                    formattedCode.Append(" ");
                }
            }
            codeDisplayTextView.Text = formattedCode.ToString();
        }

        private void UpdateCodeDisplay()
        {
            FormatEnteredCode();
            string textTooShort = Application.Context.Resources.GetString(Resource.String.CodeTooShort);
            // The warning shows for 1 to 19 characters and is cleared for an empty code and for
            // exactly 20.
            if (enteredCode.Length > 0 && enteredCode.Length < maxCharacters)
            {
                tooShortMsg.Text = textTooShort;
            }
            else
            {
                tooShortMsg.Text = "";
            }
        }

        public void InsertCharacter(char character)
        {
            var textView = this.blinkingCursorTextView;
            if (textView == null)
            {
                return;
            }
            int cursorPosition = textView.CursorPosition;
            // Display offset p maps to code index p - p/5 because each full five-cell group holds
            // one space: p = 4 (before the first space) and p = 5 (after it) both give index 4.
            int nonWhitespaceCount = cursorPosition - (cursorPosition / 5);
            if (nonWhitespaceCount >= 0 && nonWhitespaceCount <= enteredCode.Length)
            {
                enteredCode = enteredCode.Insert(nonWhitespaceCount, character.ToString());
                UpdateCodeDisplay();
                // After inserting at index n the cursor goes to n + 1 + n/4: n = 3 gives 4, which
                // lands on a group space and is nudged to 5; n = 4 gives 6, just after "1234 5".
                int newCursorPosition = nonWhitespaceCount + 1 + (nonWhitespaceCount / 4);
                if (newCursorPosition < textView.Text.Length && (textView.Text[newCursorPosition] == ' '))
                {
                    newCursorPosition += 1;
                }
                textView.SetCursorPosition(newCursorPosition);
                textView.Invalidate();
            }
        }

        public void DeleteCharacterBeforeCursor()
        {
            var textView = this.blinkingCursorTextView;
            if (textView == null)
            {
                return;
            }
            if (textView.CursorPosition > 0 && textView.Text.Length > 0)
            {
                // Calculate cursor position in terms of non-whitespace characters
                int cursorPosition = blinkingCursorTextView.CursorPosition;
                if (cursorPosition <= 0 || enteredCode.Length == 0)
                {
                    return;
                }

                // With text "1234 5" and the cursor at 6 this gives 5, so code index 4, the "5",
                // is removed.
                int nonWhitespaceCount = cursorPosition - (cursorPosition / 5); // Subtract whitespace count

                // Delete character if within bounds
                if (nonWhitespaceCount > 0 && nonWhitespaceCount <= enteredCode.Length)
                {
                    // Decrement nonWhitespaceCount by 1 to account for 0-based indexing
                    enteredCode = enteredCode.Remove(nonWhitespaceCount - 1, 1);
                }

                // Calculate new cursor position, skipping whitespace
                int newCursorPosition = nonWhitespaceCount - 1 + ((nonWhitespaceCount - 1) / 4);

                // The new offset is (n-1) + (n-1)/4; for n = 5 that is 5, and because the old text
                // still has a space at 4 the cursor steps back to 4, the end of "1234".
                if (newCursorPosition > 0 && textView.Text[newCursorPosition - 1] == ' ')
                {
                    newCursorPosition--;
                }

                textView.SetCursorPosition(newCursorPosition);
                textView.Invalidate();
            }
        }

        public void DeleteAllCharacters()
        {
            // Only the buffer and cursor are reset; the long-click caller refreshes the display
            // afterwards.
            enteredCode.Clear();
            blinkingCursorTextView.SetCursorPosition(0);
        }
        
        private void ShowPasteOption()
        {
            ClipboardManager clipboard = activity.GetSystemService(Context.ClipboardService) as ClipboardManager;
            ClipData clip = clipboard.PrimaryClip;

            string txtIncorrectLength = Application.Context.Resources.GetString(Resource.String.CodeIncorrectLength);
            string txtPaste           = Application.Context.Resources.GetString(Resource.String.Paste);
            string txtClipboardEmpty  = Application.Context.Resources.GetString(Resource.String.ClipboardIsEmpty);

            // A non-empty clip shows a one-item popup anchored to the cursor view; a missing or
            // empty clip shows a toast instead.
            if (clip != null && clip.ItemCount > 0)
            {
                Java.Lang.String pasteItem = new Java.Lang.String(txtPaste);
                var popupMenu = new PopupMenu(activity, blinkingCursorTextView);
                popupMenu.Menu.Add(0, 0, 0, pasteItem);
                popupMenu.MenuItemClick += (s, args) =>
                {
                    // The clicked item is matched by comparing its title with the Paste string.
                    if (args.Item.TitleFormatted.ToString() == pasteItem.ToString())
                    {
                        string textToPaste = (clip.GetItemAt(0).Text?.ToString() ?? "").Replace(" ", ""); // remove whitespaces
                        // Spaces are stripped first so a grouped code counts as its 20 characters;
                        // any other length gets a toast and leaves the buffer untouched.
                        if (textToPaste.Length != maxCharacters)
                        {
                            Toast.MakeText(activity, txtIncorrectLength, ToastLength.Short).Show();
                            return;
                        }
                        enteredCode.Clear();
                        enteredCode.Append(textToPaste);
                        UpdateCodeDisplay();
                        // A 20-character code displays as 24 cells including four group spaces, so
                        // Length + 4 puts the cursor at the end.
                        blinkingCursorTextView.SetCursorPosition(enteredCode.Length + 4);
                    }
                };
                popupMenu.Show();
            }
            else
            {
                Toast.MakeText(activity, txtClipboardEmpty, ToastLength.Short).Show();
            }
        }
    }
}
