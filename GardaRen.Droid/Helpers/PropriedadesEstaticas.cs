/*
 * Keeps one view and one settings activity in static properties, shared by all code in the
 * process.
 */
using Android.Views;
using GardaRen.Droid.Fragments;

namespace GardaRen.Droid.Helpers
{
    public static class PropriedadesEstaticas
    {
        public static View PedidoView { get; set; }

        public static SettingsActivity SettingsActivity { get; set; }
    }
}
