/*
 * Drives the app's keypad through Phone and checks what the code field shows. Digits appear in
 * groups of four separated by spaces and stop at twenty. The too-short message shows while there
 * are between 1 and 19 digits. Cursor positions are offsets into the displayed text, spaces
 * included. Each test calls PhoneRun.Start, and Dispose runs PhoneRun.Clean so the next test
 * begins from a fresh app.
 */
using System;
using System.Linq;
using AndroidStandIn;

namespace QuaviRix.Tests
{
    /// <summary>
    /// Entering the 20-digit code on the main screen's keypad.
    /// </summary>
    public class CodeEntryTests : IDisposable
    {
        public void Dispose() => PhoneRun.Clean();

        /// <summary>
        /// The cast exposes the cursor state and position, which are read on the UI thread through
        /// Phone.OnUi.
        /// </summary>
        private static BlinkingCursorTextView CodeView => (BlinkingCursorTextView)Phone.View("codeView");

        /// <summary>
        /// Taps the view named "button" plus each character, so the string may hold only keypad
        /// characters.
        /// </summary>
        private static void TypeDigits(string digits)
        {
            foreach (char digit in digits)
            {
                Phone.Tap("button" + digit);
            }
        }

        [Fact]
        public void EnterCode_DigitsInGroupsOfFour_BackspaceAndClearAll()
        {
            PhoneRun.Start();
            string tooShort = PhoneRun.Text(Resource.String.CodeTooShort);

            Phone.Tap("codeView");
            // Tapping the field turns the blinking cursor on.
            Assert.True(Phone.OnUi(() => CodeView.cursorState));

            TypeDigits("1234567890");
            Assert.Equal("1234 5678 90", Phone.Text("codeView"));
            Assert.Equal(tooShort, Phone.Text("tooShortMsg"));

            TypeDigits("1234567890");
            Assert.Equal("1234 5678 9012 3456 7890", Phone.Text("codeView"));
            Assert.Equal("", Phone.Text("tooShortMsg"));

            Phone.Tap("buttonBACKSPACE");
            Assert.Equal("1234 5678 9012 3456 789", Phone.Text("codeView"));
            Assert.Equal(tooShort, Phone.Text("tooShortMsg"));

            // Touching the field moves the cursor: the next digit goes in after "12".
            Phone.Touch("codeView", 2);
            Phone.Tap("button0");
            // The 0 goes in between "12" and "34", and the later digits shift and regroup: 19
            // digits become 20.
            Assert.Equal("1203 4567 8901 2345 6789", Phone.Text("codeView"));
            Phone.Tap("buttonBACKSPACE");
            // The cursor sits after the inserted 0, so backspace removes exactly that digit.
            Assert.Equal("1234 5678 9012 3456 789", Phone.Text("codeView"));

            // A long tap on backspace clears everything; an empty field shows no too-short
            // message.
            Phone.LongTap("buttonBACKSPACE");
            Assert.Equal("", Phone.Text("codeView"));
            Assert.Equal("", Phone.Text("tooShortMsg"));
        }

        [Theory]
        [InlineData("1234 5678 9012 3456 7890", "1234 5678 9012 3456 7890", null)]
        [InlineData("09876543210987654321", "0987 6543 2109 8765 4321", null)]
        [InlineData("1234 5678 9012 3456 789", "55", Resource.String.CodeIncorrectLength)]
        public void EnterCode_PasteTakesOnlyTwentyCharacters(string clipboard, string shown, int? toast)
        {
            PhoneRun.Start();
            TypeDigits("55");
            Phone.Clip(clipboard);

            // A long tap on the field opens a menu whose first item is Paste.
            Phone.LongTap("codeView");
            Assert.Contains(PhoneRun.Text(Resource.String.Paste), Phone.Screen());
            Phone.Choose(0);

            // A valid paste replaces the typed "55". A 19-digit clipboard leaves "55" and raises
            // the length toast.
            Assert.Equal(shown, Phone.Text("codeView"));
            if (toast == null)
            {
                // 24 is the end of twenty digits plus four group spaces.
                Assert.Equal(24, Phone.OnUi(() => CodeView.CursorPosition));
                Assert.Equal("", Phone.Text("tooShortMsg"));
            }
            else
            {
                Assert.Equal(PhoneRun.Text(toast.Value), Phone.Toasts.Last());
            }
        }

        [Fact]
        public void EnterCode_EmptyClipboardOffersNoPaste()
        {
            PhoneRun.Start();
            Phone.Clip(null);

            Phone.LongTap("codeView");

            // With a null clipboard no menu opens; only the empty-clipboard toast appears.
            Assert.Null(Phone.OpenMenu);
            Assert.Equal(PhoneRun.Text(Resource.String.ClipboardIsEmpty), Phone.Toasts.Last());
        }

        [Fact]
        public void EnterCode_StopsAtTwentyDigits()
        {
            PhoneRun.Start();

            // The 21st digit is ignored.
            TypeDigits("123456789012345678901");

            Assert.Equal("1234 5678 9012 3456 7890", Phone.Text("codeView"));
        }

        // Cursor offsets are display offsets: "1234 5678" has its group space at offset 4.
        [Theory]
        [InlineData(3, "1230 4567 8", 5)]
        [InlineData(5, "1234 0567 8", 6)]
        [InlineData(9, "1234 5678 0", 11)]
        public void EnterCode_DigitGoesInAtTheTouchedOffset(int touched, string shown, int cursor)
        {
            PhoneRun.Start();
            TypeDigits("12345678");

            // For example, touching offset 3 and typing 0 gives "1230 4567 8". The cursor moves to
            // 5, past the new group space. Touching 5 gives "1234 0567 8" with the cursor at 6,
            // and touching 9 appends to give "1234 5678 0" with the cursor at 11.
            Phone.Touch("codeView", touched);
            Phone.Tap("button0");

            Assert.Equal(shown, Phone.Text("codeView"));
            Assert.Equal(cursor, Phone.OnUi(() => CodeView.CursorPosition));
        }

        [Theory]
        [InlineData(0, "1234 5678", 0)]
        [InlineData(5, "1235 678", 3)]
        [InlineData(6, "1234 678", 4)]
        public void EnterCode_BackspaceDeletesBeforeTheTouchedOffset(int touched, string shown, int cursor)
        {
            PhoneRun.Start();
            TypeDigits("12345678");

            Phone.Touch("codeView", touched);
            // At offset 0 nothing is deleted. At 5, just after the space, the 4 goes and the
            // cursor lands at 3. At 6 the 5 goes and the cursor lands at 4, before the space.
            Phone.Tap("buttonBACKSPACE");

            Assert.Equal(shown, Phone.Text("codeView"));
            Assert.Equal(cursor, Phone.OnUi(() => CodeView.CursorPosition));
        }
    }
}
