/*
 * Reads the device position once through the Geolocator plugin and returns it to the core as
 * decimal numbers.
 */
using System;
using GardaRen.Core.Services;
using Plugin.Geolocator;

namespace GardaRen.Droid.Services
{
    public class GpsService : IGpsService
    {
        // Latitude e longitude, ou null sem posição
        public decimal[] PosicaoAtual()
        {
            try
            {
                // Blocks the calling thread for up to 10 seconds. A timeout or a denied permission
                // throws, and the catch turns that into null.
                var posicao = CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
                // Index 0 holds the latitude and index 1 the longitude.
                return new[] { (decimal)posicao.Latitude, (decimal)posicao.Longitude };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
