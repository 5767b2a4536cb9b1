// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the Gauntlet layer recording the movies it loads, and the movie handle.
using System.Collections.Generic;
using System.IO;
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

        // Host side: the GUI/Prefabs/ folders of the loaded modules, where each movie is a <Movie>.xml file.
        public static List<string> MovieFolders { get; } = new List<string>();

        // As in the game, a movie whose file no module has cannot be loaded.
        public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
        {
            if (!MovieFolders.Exists(folder => File.Exists(Path.Combine(folder, movieName + ".xml"))))
            {
                throw new FileNotFoundException("Movie not found: " + movieName);
            }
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
