// Stand-in for Plugin.Geolocator: the GPS answers with the position a run or test set beforehand
// (CrossGeolocator.Posicao); without one there is no fix and the request times out as the plugin's does.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.Now;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static bool GpsLigado { get; set; } = true;

        public static Position Posicao { get; set; }

        public static int Pedidos { get; internal set; }

        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        public bool IsGeolocationEnabled => CrossGeolocator.GpsLigado;

        /// <summary>
        /// Ignores timeout, token and includeHeading and, unlike the plugin, never waits for a fix:
        /// with GPS off or no preset position it returns an already-cancelled task.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            CrossGeolocator.Pedidos++;
            var posicao = CrossGeolocator.Posicao;
            if (!CrossGeolocator.GpsLigado || posicao == null)
            {
                return Task.FromCanceled<Position>(new CancellationToken(true));
            }
            return Task.FromResult(new Position(posicao.Latitude, posicao.Longitude));
        }
    }
}
