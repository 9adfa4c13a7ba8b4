/*
 * Adds a change-raising method whose name argument defaults to the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace AutoNotifier
{
    public interface IAutoNotifier : INotifyPropertyChanged
    {
        void OnPropertyChanged([CallerMemberName] string name = null);
    }
}
