/*
 * Wraps a private Dictionary and, after each write through the indexer or Add, raises a collection
 * Reset and property changes for Count and the indexer, so bindings re-read every entry. Reads
 * never notify, and entries can only be added or replaced.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace GardaRen.Core.Helpers
{
    // Dicionário que avisa a tela das mudanças (erros de validação por propriedade).
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> _itens = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => _itens.Count;

        // Chave ausente devolve o valor padrão, para a tela poder ligar a qualquer campo.
        public TValue this[TKey key]
        {
            get => _itens.TryGetValue(key, out var valor) ? valor : default(TValue);
            set
            {
                // Adds the key when it is absent and replaces the value when it is present; either
                // way all listeners are told.
                _itens[key] = value;
                Avisar();
            }
        }

        public bool ContainsKey(TKey key) => _itens.ContainsKey(key);

        public void Add(TKey key, TValue value)
        {
            // Unlike the indexer, Dictionary.Add throws ArgumentException on a duplicate key;
            // ContainsKey lets callers check first.
            _itens.Add(key, value);
            Avisar();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _itens.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Avisar()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the property name binding engines watch for an indexer, so a binding
            // such as Erros[Nome] refreshes.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
