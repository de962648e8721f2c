// Stand-in for MonoMod's IL tools; the plug-in only imports the namespace.
namespace MonoMod.Cil
{
    public class ILContext { }
}
