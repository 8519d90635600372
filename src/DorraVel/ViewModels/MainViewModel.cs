/*
 * View model that exposes a fixed greeting string for binding.
 */
namespace DorraVel.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        public string Greeting => "Welcome to Avalonia!";
    }
}
