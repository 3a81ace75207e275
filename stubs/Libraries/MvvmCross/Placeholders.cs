// Stand-in for MvvmCross 6.x (MvvmCross.Binding.BindingContext, MvvmCross.Plugin.Json and namespaces the app only
// imports: MvvmCross.Core, .Logging, .Plugin, .Plugin.Messenger, .WeakSubscription).
using System;
using MvvmCross.Base;
using Newtonsoft.Json;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        public MvxBindingContext(object dataContext = null)
        {
            DataContext = dataContext;
        }

        public object DataContext { get; set; }
    }
}

namespace MvvmCross.Plugin.Json
{
    public class MvxJsonConverter : IMvxJsonConverter
    {
        /// <summary>
        /// Json.NET's default settings are used here, while the MvvmCross plugin passes its own,
        /// which for example replace existing collections instead of merging into them.
        /// </summary>
        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText);
        public object DeserializeObject(Type type, string inputText) => JsonConvert.DeserializeObject(inputText, type);
        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise);
    }
}

namespace MvvmCross.Core { internal class Placeholder { } }
namespace MvvmCross.Logging { internal class Placeholder { } }
namespace MvvmCross.Plugin { internal class Placeholder { } }
namespace MvvmCross.Plugin.Messenger { internal class Placeholder { } }
namespace MvvmCross.WeakSubscription { internal class Placeholder { } }
