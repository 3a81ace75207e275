// Stand-in for Plugin.Media: the code only imports its namespaces (Plugin.Media, Plugin.Media.Abstractions), nothing is called.
namespace Plugin.Media
{
    public static class CrossMedia
    {
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
    }
}
