namespace Ixritra.Segy.Navigation
{
    using Ixritra.Segy.Navigation.CoordinateSystems;

    /// <summary>
    /// Predicts trace positions from navigation data. The program that loads the plug-in hands
    /// one in; without it the exports take positions from the trace headers.
    /// </summary>
    public interface INavigation
    {
        bool TryPredictTraceCoordinate(int traceIndex, out Point2D<double> coordinate);
    }
}

namespace Ixritra.Segy.Navigation.CoordinateSystems
{
    public struct Point2D<T>
    {
        public T X { get; set; }

        public T Y { get; set; }
    }
}
