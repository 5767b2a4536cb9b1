// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: the Gauntlet layer recording the movies it loads, and the movie handle with the buttons its file binds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;

namespace TaleWorlds.GauntletUI.Data
{
    public partial interface IGauntletMovie
    {
        string MovieName { get; }
        ViewModel ViewModel { get; }
        // Host side: the player clicks a button of the movie, which calls the command it binds (Command.Click) on the view
        // model it shows; a command that no button of the movie binds cannot be clicked.
        void Click(ViewModel dataSource, string command);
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
            string file = MovieFolders.Select(folder => Path.Combine(folder, movieName + ".xml")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("Movie not found: " + movieName);
            var movie = new GauntletMovie(movieName, dataSource, file);
            _movies.Add(movie);
            return movie;
        }

        public void ReleaseMovie(IGauntletMovie movie) => _movies.Remove(movie);

        private sealed class GauntletMovie : IGauntletMovie
        {
            private readonly HashSet<string> _commands;

            public GauntletMovie(string movieName, ViewModel viewModel, string file)
            {
                MovieName = movieName;
                ViewModel = viewModel;
                _commands = new HashSet<string>(Regex.Matches(File.ReadAllText(file), "Command\\.Click=\"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
            }

            public string MovieName { get; }
            public ViewModel ViewModel { get; }

            public void Click(ViewModel dataSource, string command)
            {
                if (!_commands.Contains(command))
                    throw new InvalidOperationException($"{MovieName} has no button bound to {command}");
                dataSource.ExecuteCommand(command);
            }
        }
    }
}
