using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace GardaRen.Droid.Controls
{
    // Campo declarado nos layouts de leitura de código de barras e contagem de estoque
    [Register("gardaren.droid.controls.EditTextCustomKeyboard")]
    public class EditTextCustomKeyboard : EditText
    {
        public EditTextCustomKeyboard(Context context) : base(context)
        {
        }

        /// <summary>
        /// Layout inflation calls this constructor and passes the XML attributes; the Register name
        /// must match the layout element.
        /// </summary>
        public EditTextCustomKeyboard(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
