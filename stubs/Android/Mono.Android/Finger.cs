// Stand-in for the phone's touch screen: the finger's commands (tap, long tap, touch at a character, list item,
// dialog/menu choice, OK, Cancel, back, clipboard text) and the screen read back as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace AndroidStandIn
{
    /// <summary>A finger command that cannot be done on the screen as it is (no such view, no dialog open ...).</summary>
    public class FingerException : InvalidOperationException
    {
        public FingerException(string message) : base(message)
        {
        }
    }

    public static partial class Phone
    {
        /// <summary>Runs a finger's action on the UI thread; what the app's code throws there is a crash (and comes back to the caller).</summary>
        private static void Do(Action action)
        {
            OnUi(() =>
            {
                try
                {
                    action();
                }
                catch (FingerException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    ReportCrash(e);
                    throw;
                }
            });
        }

        /// <summary>The view with this id name (Resource.Id field or layout id) on the current screen, null when none.</summary>
        public static View View(string idName) => OnUi(() => FindView(idName));

        /// <summary>Text of the TextView with this id name.</summary>
        public static string Text(string idName) => OnUi(() => (FindView(idName) as TextView)?.Text);

        private static IEnumerable<View> Walk(View root)
        {
            if (root == null)
            {
                yield break;
            }
            yield return root;
            if (root is ViewGroup g && !(root is AdapterView))
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    foreach (var v in Walk(g.GetChildAt(i)))
                    {
                        yield return v;
                    }
                }
            }
        }

        private static string IdNameOf(View v) => v.IdName ?? (v.Id != Android.Views.View.NoId ? Package.Name("Id", v.Id) : null);

        private static View FindView(string idName)
        {
            var activity = Stack.LastOrDefault();
            return activity == null ? null : Walk(activity.ContentView).FirstOrDefault(v => IdNameOf(v) == idName);
        }

        private static View Target(string idName)
        {
            if (Stack.Count == 0)
            {
                throw new FingerException("No activity is on the screen.");
            }
            if (Dialogs.Count > 0)
            {
                // On a device, a touch outside a dialog's window goes to the dialog and never to
                // the activity beneath it. Here the finger command fails instead.
                throw new FingerException("A dialog covers the screen: choose, ok, cancel or back.");
            }
            var view = FindView(idName) ?? throw new FingerException("No view with id " + idName + " on the screen.");
            for (var v = view; v != null; v = v.Parent)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    throw new FingerException("View " + idName + " is not visible.");
                }
            }
            return view;
        }

        /// <summary>A touch outside an open popup menu only dismisses the menu.</summary>
        private static bool DismissMenuFirst()
        {
            if (_menu != null)
            {
                _menu.Dismiss();
                return true;
            }
            return false;
        }

        /// <summary>
        /// downTime is 0 and the clock is Environment.TickCount64, not SystemClock.uptimeMillis as
        /// on Android. A handler that measures a press from the down time therefore gets no real
        /// duration.
        /// </summary>
        private static MotionEvent Event(MotionEventActions action, float x, float y) =>
            MotionEvent.Obtain(0, Environment.TickCount64, action, x, y, 0);

        /// <summary>Where a finger lands to reach character offset <paramref name="offset"/> of a text view (-1: after the text).</summary>
        private static float[] Spot(View view, int offset)
        {
            if (!(view is TextView text))
            {
                return new float[] { 0, 0 };
            }
            var layout = text.Layout;
            if (offset < 0)
            {
                int last = layout.LineCount - 1;
                int length = layout.GetLineEnd(last) - layout.GetLineStart(last);
                return new[] { length * Android.Text.Layout.CharWidth + Android.Text.Layout.CharWidth / 2, (layout.GetLineTop(last) + layout.GetLineBottom(last)) / 2f };
            }
            int line = layout.GetLineForOffset(offset);
            return new[] { layout.GetPrimaryHorizontal(offset), (layout.GetLineTop(line) + layout.GetLineBottom(line)) / 2f };
        }

        /// <summary>A short tap on the view (on a text view: just after its text).</summary>
        public static void Tap(string idName) => Touch(idName, -1);

        /// <summary>A short tap on a text view at the boundary before character <paramref name="offset"/>.</summary>
        public static void Touch(string idName, int offset)
        {
            Do(() =>
            {
                if (DismissMenuFirst())
                {
                    return;
                }
                var view = Target(idName);
                float[] at = Spot(view, offset);
                // The events go straight to the target view, not from the window root down through
                // each parent as on a device. So no parent's onInterceptTouchEvent sees them.
                view.DispatchTouchEvent(Event(MotionEventActions.Down, at[0], at[1]));
                view.DispatchTouchEvent(Event(MotionEventActions.Up, at[0], at[1]));
            });
            Settle();
        }

        /// <summary>The finger is held on the view for the long-press time, then lifted.</summary>
        public static void LongTap(string idName)
        {
            View view = null;
            bool dismissed = false;
            Do(() =>
            {
                dismissed = DismissMenuFirst();
                if (dismissed)
                {
                    return;
                }
                view = Target(idName);
                float[] at = Spot(view, -1);
                view.DispatchTouchEvent(Event(MotionEventActions.Down, at[0], at[1]));
            });
            if (dismissed)
            {
                Settle();
                return;
            }
            Thread.Sleep(LongPressMs);
            Do(() =>
            {
                view.LongPress();
                float[] at = Spot(view, -1);
                view.DispatchTouchEvent(Event(MotionEventActions.Up, at[0], at[1]));
            });
            Settle();
        }

        /// <summary>A tap on row <paramref name="position"/> of a list (the first visible list, or the one with <paramref name="listId"/>).</summary>
        public static void Item(int position, string listId = null)
        {
            Do(() =>
            {
                if (DismissMenuFirst())
                {
                    return;
                }
                AdapterView list;
                if (listId != null)
                {
                    list = Target(listId) as AdapterView ?? throw new FingerException(listId + " is not a list.");
                }
                else
                {
                    if (Dialogs.Count > 0)
                    {
                        throw new FingerException("A dialog covers the screen: choose, ok, cancel or back.");
                    }
                    list = Walk(Stack.LastOrDefault()?.ContentView).OfType<AdapterView>().FirstOrDefault(v => v.Visibility == ViewStates.Visible)
                        ?? throw new FingerException("No list on the screen.");
                }
                var adapter = list.RawAdapter;
                if (adapter == null || position < 0 || position >= adapter.Count)
                {
                    throw new FingerException("The list has no row " + position + ".");
                }
                var row = adapter.GetView(position, null, list);
                list.PerformItemClick(row, position, adapter.GetItemId(position));
            });
            Settle();
        }

        /// <summary>Picks item <paramref name="index"/> of the open popup menu, else of the open dialog's list.</summary>
        public static void Choose(int index)
        {
            Do(() =>
            {
                if (_menu != null)
                {
                    _menu.ClickItem(index);
                    return;
                }
                var dialog = Dialogs.LastOrDefault() as AlertDialog ?? throw new FingerException("No menu or list dialog is open.");
                dialog.ClickItem(index);
            });
            Settle();
        }

        /// <summary>The open dialog's positive button.</summary>
        public static void Ok() => DialogButton(AlertDialog.ButtonPositive, "OK");

        /// <summary>The open dialog's negative button.</summary>
        public static void Cancel() => DialogButton(AlertDialog.ButtonNegative, "cancel");

        private static void DialogButton(int which, string name)
        {
            Do(() =>
            {
                var dialog = Dialogs.LastOrDefault() as AlertDialog ?? throw new FingerException("No dialog is open.");
                if (!dialog.Buttons.ContainsKey(which))
                {
                    throw new FingerException("The dialog has no " + name + " button.");
                }
                dialog.ClickButton(which);
            });
            Settle();
        }

        /// <summary>The back key: closes an open menu, cancels a cancelable dialog, else the activity's OnBackPressed.</summary>
        public static void Back()
        {
            Do(() =>
            {
                if (DismissMenuFirst())
                {
                    return;
                }
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                    return;
                }
                Stack.LastOrDefault()?.OnBackPressed();
            });
            Settle();
        }

        /// <summary>Puts plain text on the clipboard (what copying it in another app does); null empties the clipboard.</summary>
        public static void Clip(string text)
        {
            Clipboard.PrimaryClip = text == null ? null : ClipData.NewPlainText("text", text);
        }

        // ---- the screen as text ----

        /// <summary>The screen now: title, each view (id name, kind, text), list rows, an open dialog or menu, toasts.</summary>
        public static string Screen()
        {
            return OnUi(() =>
            {
                var sb = new StringBuilder();
                var activity = Stack.LastOrDefault();
                if (activity == null)
                {
                    sb.AppendLine(_launched ? "(the app is closed)" : "(the app is not started)");
                }
                else
                {
                    sb.Append("=== ").Append(activity.Title).Append(" ===");
                    if (activity.Busy)
                    {
                        sb.Append(" (busy)");
                    }
                    sb.Append("   [").Append(activity.GetType().Name).AppendLine("]");
                    Render(activity.ContentView, sb);
                }
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    DescribeDialog(dialog, sb);
                }
                if (_menu != null)
                {
                    sb.AppendLine("--- menu ---");
                    for (int i = 0; i < _menu.Menu.Size(); i++)
                    {
                        sb.Append("  ").Append(i).Append(": ").AppendLine(_menu.Menu.GetItem(i).TitleFormatted?.ToString());
                    }
                }
                lock (ToastTexts)
                {
                    long now = Environment.TickCount64;
                    for (int i = 0; i < ToastsOnScreen.Count; i++)
                    {
                        var t = ToastsOnScreen[i];
                        if (!t.Item3 || t.Item2 > now)
                        {
                            sb.Append("toast: ").AppendLine(t.Item1);
                        }
                        ToastsOnScreen[i] = Tuple.Create(t.Item1, t.Item2, true);
                    }
                    ToastsOnScreen.RemoveAll(t => t.Item2 <= now);
                }
                lock (CrashList)
                {
                    foreach (var e in CrashList)
                    {
                        sb.Append("!!! the app crashed: ").Append(e.GetType().Name).Append(": ").AppendLine(e.Message);
                    }
                }
                return sb.ToString();
            });
        }

        private static string OneLine(string s) => (s ?? "").Replace("\r\n", "\n").Replace("\n", " / ");

        /// <summary>The view's text with '|' where it drew a vertical line (a text cursor).</summary>
        private static string Drawn(TextView view)
        {
            var canvas = new Canvas();
            view.Draw(canvas);
            string text = view.Text;
            var layout = view.Layout;
            var marks = new SortedSet<int>();
            foreach (var l in canvas.Lines.Where(l => Math.Abs(l[0] - l[2]) < 0.5f))
            {
                int line = layout.GetLineForVertical((int)((l[1] + l[3]) / 2));
                int start = layout.GetLineStart(line);
                int offset = start + (int)Math.Floor(l[0] / Android.Text.Layout.CharWidth);
                marks.Add(Math.Clamp(offset, start, layout.GetLineEnd(line)));
            }
            foreach (int m in marks.Reverse())
            {
                text = text.Insert(m, "|");
            }
            return text;
        }

        /// <summary>One line per view; the views of a horizontal row share a line. Hidden views are left out.</summary>
        private static void Render(View view, StringBuilder sb)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (view is AdapterView list)
            {
                string id = IdNameOf(view);
                var adapter = list.RawAdapter;
                int count = adapter?.Count ?? 0;
                sb.Append("  ").Append(id ?? "-").Append(" (").Append(view.GetType().Name).Append("): ")
                    .Append(count).Append(count == 1 ? " row" : " rows").AppendLine(view.Enabled ? "" : " (disabled)");
                for (int i = 0; i < count; i++)
                {
                    var row = adapter.GetView(i, null, list);
                    string rowText = string.Join(" ", Walk(row).OfType<TextView>().Select(x => x.Text).Where(x => x.Length > 0));
                    sb.Append("    [").Append(i).Append("] ").AppendLine(OneLine(rowText));
                }
                return;
            }
            if (view is ViewGroup group)
            {
                var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).Where(c => c.Visibility == ViewStates.Visible).ToList();
                if (group is LinearLayout row && row.Orientation == Orientation.Horizontal && children.All(c => !(c is ViewGroup)))
                {
                    var parts = children.Select(Describe).Where(d => d != null).ToList();
                    if (parts.Count > 0)
                    {
                        sb.Append("  ").AppendLine(string.Join("   ", parts));
                    }
                    return;
                }
                foreach (var c in children)
                {
                    Render(c, sb);
                }
                return;
            }
            string line = Describe(view);
            if (line != null)
            {
                sb.Append("  ").AppendLine(line);
            }
        }

        /// <summary>A view as text: [id "label"] for a button, id: "text" for a text, id (Kind) otherwise; null when it shows nothing.</summary>
        private static string Describe(View view)
        {
            string id = IdNameOf(view);
            string state = view.Enabled ? "" : " (disabled)";
            switch (view)
            {
                case Button b:
                    return "[" + (id ?? "-") + " \"" + OneLine(b.Text) + "\"]" + state;
                case TextView t:
                    string text = Drawn(t);
                    if (id == null && text.Length == 0)
                    {
                        return null;
                    }
                    string hint = text.Length == 0 && !string.IsNullOrEmpty(t.Hint) ? " (hint \"" + OneLine(t.Hint) + "\")" : "";
                    string kind = t.GetType() == typeof(TextView) ? "" : " (" + t.GetType().Name + ")";
                    return (id ?? "-") + kind + ": \"" + OneLine(text) + "\"" + hint + state;
                case ImageButton _:
                    return "[" + (id ?? "-") + "]" + state;
                default:
                    return id == null ? null : id + " (" + view.GetType().Name + ")" + state;
            }
        }

        private static void DescribeDialog(Dialog dialog, StringBuilder sb)
        {
            sb.Append("--- dialog: ").Append(dialog.Title ?? "").AppendLine(" ---");
            if (dialog is AlertDialog alert)
            {
                if (!string.IsNullOrEmpty(alert.Message))
                {
                    sb.Append("  ").AppendLine(OneLine(alert.Message));
                }
                if (alert.Items != null)
                {
                    for (int i = 0; i < alert.Items.Length; i++)
                    {
                        sb.Append("  ").Append(i == alert.CheckedItem ? "(*) " : "( ) ");
                        sb.Append(i).Append(": ").AppendLine(OneLine(alert.Items[i]));
                    }
                }
                var buttons = new List<string>();
                if (alert.Buttons.TryGetValue(AlertDialog.ButtonPositive, out var ok))
                {
                    buttons.Add("ok: " + ok.Item1);
                }
                if (alert.Buttons.TryGetValue(AlertDialog.ButtonNegative, out var cancel))
                {
                    buttons.Add("cancel: " + cancel.Item1);
                }
                if (buttons.Count > 0)
                {
                    sb.Append("  [").Append(string.Join("]  [", buttons)).AppendLine("]");
                }
            }
        }
    }
}
