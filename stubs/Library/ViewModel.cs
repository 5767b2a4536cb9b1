// Stand-in for the game (TaleWorlds.*, SandBox.*), not the game: ViewModel property notifications.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TaleWorlds.Library;

public partial class ViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    public void OnPropertyChangedWithValue<T>(T value, [CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);
}
