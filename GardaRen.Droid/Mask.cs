/*
 * Formats typed digits through a pattern as the user types into an EditText. Aplica does the
 * formatting as a pure function, and AfterTextChanged applies it to the field after each edit.
 * When the result differs from the current text, the text is replaced and the cursor is moved to
 * the end. A flag stops the watcher from reacting to its own replacement.
 */
using System.Linq;
using System.Text;
using Android.Text;
using Android.Widget;
using Java.Lang;

namespace GardaRen.Droid
{
    // Máscara de digitação: cada # recebe um dígito, os outros caracteres são inseridos ("##/##": 0125 → 01/25)
    public class Mask : Object, ITextWatcher
    {
        private readonly EditText _editText;
        private readonly string _mask;
        private bool _atualizando;

        public Mask(EditText editText, string mask)
        {
            _editText = editText;
            _mask = mask;
        }

        /// <summary>
        /// Only digits are kept, so "01/2a5" and "0125" give the same result. A separator is
        /// written only when another digit follows it. For "##/##": "012" gives "01/2" and "01"
        /// gives "01". Digits beyond the count of # are dropped, so "01256" gives "01/25".
        /// </summary>
        public static string Aplica(string texto, string mask)
        {
            var digitos = new string((texto ?? "").Where(char.IsDigit).ToArray());
            var resultado = new System.Text.StringBuilder();
            var i = 0;

            foreach (var c in mask)
            {
                if (i >= digitos.Length)
                {
                    break;
                }

                resultado.Append(c == '#' ? digitos[i++] : c);
            }

            return resultado.ToString();
        }

        public void AfterTextChanged(IEditable s)
        {
            // Setting _editText.Text fires this watcher again, and this guard makes that nested
            // call return at once.
            if (_atualizando)
            {
                return;
            }

            var texto = Aplica(s.ToString(), _mask);

            // Rewriting only when the text changes also ends the cycle once the field already
            // matches the mask.
            if (texto != s.ToString())
            {
                _atualizando = true;
                _editText.Text = texto;
                // Replacing the text resets the cursor, so it is put back at the end of the
                // formatted value.
                _editText.SetSelection(texto.Length);
                _atualizando = false;
            }
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
        }
    }
}
