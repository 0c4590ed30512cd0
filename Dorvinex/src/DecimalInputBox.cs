using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;


namespace Dorvinex
{
	/// <summary>
	/// Derived TextBox class that limits input to correct double or integer format. </summary>
	/// 
	/// <remarks>
	/// Additional property:
	///    AllowNegative (to allow use of the negative sign)
	/// Two methods are overridden to filter input:
	///            OnKeyPress  [override]
	///               WndProc  [override]
	/// </remarks>
	///
	public class DecimalInputBox : TextBox
	{
		#region Constructors

		public DecimalInputBox()
		{
			// Twenty characters leaves room for sign, digits, separators and an exponent such as
			// "-1,234.5e-12" while capping entry length.
			MaxLength = 20;
		}
		#endregion

		#region Methods
		[DllImport("kernel32.dll")]
		public static extern bool Beep(int freq, int duration);
		#endregion

		#region Custom Overridable Methods

		/// <summary>
		/// Sounds a system beep when keypresses are ignored.
		/// </summary>
		protected static void ErrorBeep()
		{
			// Frequency 1000 and duration 500 are passed straight to the kernel32 Beep function: 1000
			// Hz for 500 ms.
			Beep(1000, 500);
		}
		#endregion

		#region Overridden Methods

		/// <summary>
		/// Limits keypresses to the minimum subset that produces valid floating point numbers. </summary>
		/// 
		/// <remarks>
		/// Pasted text does not pass through this method, so WndProc checks pasted text separately.
		/// 
		/// The decimal separator, group separator and negative sign are taken from the 
		/// current culture (CurrentCulture).  An exponent may be typed with 'e' or 'E'.
		/// </remarks>

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// enables override in derived classes
			base.OnKeyPress(e);

			// useful constants:
			NumberFormatInfo fmt      = NumberFormatInfo.CurrentInfo;

			string dsep               = fmt.NumberDecimalSeparator;
			string gsep               = fmt.NumberGroupSeparator;
			string negs               = fmt.NegativeSign;

			// Compared as a string because the culture's separators and negative sign are strings,
			// not single chars.
			string kpr                = e.KeyChar.ToString();

			int    selStart           = SelectionStart;
			int    selLength          = SelectionLength;
			int    expIndex           = -1;

 			// digits are now ok anywhere
			if(Char.IsDigit(e.KeyChar))
			{
				// check first case of '-' before first digit
				int minusIndex = Text.IndexOf(negs);
				// Uses the SelectionStart property directly; selStart and selLength are captured
				// but not read below.
				if(minusIndex == 0 && SelectionStart <= minusIndex)
				{
					// Text must start with '-' for this to be true (minusIndex == 0)
					// and the SelectionStart has to be in front of '-'.
					e.Handled = true;
					ErrorBeep();
				}

				// The convenient exponent context for numbers > 1.0e+99.
				expIndex = Text.IndexOfAny(exponent);
				// Digits after an 'e' are checked as the new exponent: with "1e9" and caret at the
				// end, typing '9' tests 99 and is accepted, a further digit tests 999 and is
				// refused.
				if(expIndex > -1 && 
					 SelectionStart > expIndex && 
					 Decimal.TryParse(Text.Substring(expIndex + 1, Text.Length - (expIndex + 1)) + e.KeyChar.ToString(),
					                  out decimal expo))
				{
					// There is an exponent to analyze:
					if(expo > 99 || expo < -99)
					{
						// the number is too big for decimal
						e.Handled = true;
						ErrorBeep();
					}
				}
			}
			else
			// decimal point
			if(kpr.Equals(dsep))
			{
				// dsep is legal as the first char string:
				if(Text.Contains(dsep) || (Text.IndexOfAny(exponent) > -1 && SelectionStart > Text.IndexOfAny(exponent)))
				{
					e.Handled = true;
					ErrorBeep();
				}
			}
			else
			// group separator
			if(kpr.Equals(gsep))
			{
				// this is illegal as the first char string:
				if(SelectionStart == 0 || SelectionStart < Text.IndexOf('-') || (Text.IndexOfAny(exponent) > -1 && SelectionStart > Text.IndexOfAny(exponent)))
				{
					e.Handled = true;
					ErrorBeep();
				}
			}
			else
			// exponent character
			if(kpr.Equals("e") || kpr.Equals("E"))
			{
				// Only one exponent is kept, and it needs at least one character before it.
				if(SelectionStart == 0 || Text.Contains("e") || Text.Contains("E"))
				{
					e.Handled = true;
					ErrorBeep();
				}
			}
			else
			// Negative sign: technically this is arbitrarily in the middle or at the end, but let's assume zero location
			if(kpr.Equals(negs))
			{
				expIndex = Text.IndexOfAny(exponent);
				// A sign typed directly after 'e' or 'E' is treated as the exponent sign, not the
				// number's sign.
				if(expIndex != -1 && SelectionStart == expIndex + 1)
				{
					// negative exponent -, improper if typed twice:
					if(Text.Length - 1 > expIndex && Text[expIndex + 1] == '-')
					{
						// negative exponent already entered in
						e.Handled = true;
						ErrorBeep();
					}
				}
				else
				{
					if(AllowNegative)
					{
						// A leading sign is accepted only at position 0 and only when the text
						// does not already start with '-'.
						if(Text.IndexOf('-') == 0 || SelectionStart != 0)
						{
							// Must be the first char but not after the first digit
							e.Handled = true;
							ErrorBeep();
						}
					}
					else
					{
						// Not allowed if we disallow negatives
						e.Handled = true;
						ErrorBeep();
					}
				}
			}
			else
			// else allow
			if(e.KeyChar == 8)
			{
				// accepting the backspace is not a problem
				// this branch isn't necessary, but is shown for documentation reasons
				// this allows the backspace key to pass, but all 
				// other cases must exercise the e.Handled line.
			}
			else 
			if((Control.ModifierKeys & Keys.Control) != 0)
			{
				// To this point in the code if the ctrl key is held down it means the keypress is control
				// with another key.  Allow these to function.
				return;
			}
			else
			{
				// default:
				e.Handled = true;
				ErrorBeep();
			}
		}

		/// <summary>
		/// Checks the value of a pasted entry before sending it off to the window procedure. </summary>
		/// 
		/// <remarks>
		/// The text is pasted at the current selection location.  If text is currently selected the 
		/// paste will overwrite it.  This routine checks the WM_PASTE message (e.g. Ctrl-V), 
		/// but not Ctrl-X or Ctrl-C.
		/// </remarks>

		protected override void WndProc(ref Message m)
		{
			// 0x0302 is WM_PASTE; the message is checked only when the clipboard holds text.
			if(m.Msg == 0x0302 && Clipboard.ContainsText())
			{
				int selEnd = SelectionStart + SelectionLength;
				string leftOfCaret = Text.Substring(0, SelectionStart);
				string rightOfCaret = Text.Substring(selEnd, Text.Length - selEnd);
				// Builds the text as it would be after the paste, with any selection replaced by
				// the clipboard text.
				string textToVerify = leftOfCaret + Clipboard.GetText() + rightOfCaret;

				if (!AllowNegative && textToVerify.Length > 0)
				{
					// we are not allowing negatives in this entry box
					if (textToVerify[0] == '-')
					{
						ErrorBeep();
						// Returning without calling base.WndProc drops the message, so nothing is
						// pasted.
						return;
					}
				}

				// Parses with the current culture and default decimal styles, so a pasted exponent
				// form is refused even though typed 'e' is allowed.
				if(!Decimal.TryParse(textToVerify, out decimal val))
				{
					// Reject the entry if it fails to parse:
					ErrorBeep();
					return;
				}
			}

			// If we aren't stopped at this point then continue.
			base.WndProc(ref m);
		}
		#endregion


		#region Accessors

		/// <summary>
		/// Gets text in a form that can be put through conversion routines. </summary>
		/// 
		/// <returns> Text with trailing negative signs and exponent characters 
		/// removed. </returns>

		public string GetValue()
		{
			string temp = Text;

			// If the end of the entered string is in the form of 'granulations' -, E, or E-, 
			// leave the temp string value at the base mantissa characters to correctly parse
			temp = temp.TrimEnd(new char[] { '-' }).TrimEnd(exponent);

			// A lone sign has no value and is returned as empty text.
			if(temp == "-")
				return string.Empty;
			else
				return temp;
		}

		/// <summary>
		/// Parses contents of text box as a double. </summary>
		
		public double DoubleValue
		{
			// NumberStyles.Any accepts the sign, group separators and exponent that typing allows;
			// empty text throws.
			get	{ return Double.Parse(GetValue(), NumberStyles.Any); }
		}

		/// <summary>
		/// Parses contents of text box as a decimal. </summary>
		/// 
		/// <remarks>
		/// Care must be taken that the input not exceed the range of decimal 
		/// or a runtime exception may be thrown. </remarks>

		public decimal DecimalValue
		{
			get	{ return Decimal.Parse(GetValue(), NumberStyles.Any); }
		}

		/// <summary>
		/// Get or set flag that indicates whether negative is allowed. </summary>
		///
		public bool AllowNegative
		{
			get; set;
		}
		#endregion Accessors

		#region Member Variables
		private static readonly char[] exponent = new char[] { 'e', 'E' };
		#endregion Member Variables
	}
}
