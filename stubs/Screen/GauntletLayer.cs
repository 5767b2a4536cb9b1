// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the Gauntlet layer recording the movies it loads, and the movie handle.
using System.Collections.Generic;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.GauntletUI.Data
{
    public partial interface IGauntletMovie
    {
        string MovieName { get; }
        ViewModel ViewModel { get; }
    }
}

namespace TaleWorlds.Engine.GauntletUI
{
    public partial class GauntletLayer
    {
        private readonly List<IGauntletMovie> _movies = new List<IGauntletMovie>();

        public GauntletLayer(int localOrder, string categoryId = "GauntletLayer", bool shouldClear = false)
            : base(localOrder, categoryId) => ShouldClear = shouldClear;

        public bool ShouldClear { get; }
        public IReadOnlyList<IGauntletMovie> Movies => _movies;

        public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            var movie = new GauntletMovie(movieName, dataSource);
            _movies.Add(movie);
            return movie;
        }

        public void ReleaseMovie(IGauntletMovie movie) => _movies.Remove(movie);

        private sealed class GauntletMovie : IGauntletMovie
        {
            public GauntletMovie(string movieName, ViewModel viewModel)
            {
                MovieName = movieName;
                ViewModel = viewModel;
            }

            public string MovieName { get; }
            public ViewModel ViewModel { get; }
        }
    }
}
