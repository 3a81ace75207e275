// Stand-in for Java.Lang / Java.IO (Xamarin.Android bindings): plain, no XML is read; plain .NET objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Disposing does nothing here, while in Xamarin.Android Dispose releases the object's Java
        /// peer.
        /// </summary>
        public void Dispose() { }
    }

    public interface ICharSequence : IEnumerable<char> { }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _valor;

        public String(string valor) => _valor = valor ?? "";

        public IEnumerator<char> GetEnumerator() => _valor.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _valor.GetEnumerator();
        public override string ToString() => _valor;
    }

    public class IndexOutOfBoundsException : Exception
    {
        public IndexOutOfBoundsException(string message = null) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }
        public string Path => AbsolutePath;
        public override string ToString() => AbsolutePath;
    }
}
