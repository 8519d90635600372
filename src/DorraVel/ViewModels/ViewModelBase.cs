/*
 * Common base for view models, inheriting ReactiveUI change notification.
 */
using ReactiveUI;

namespace DorraVel.ViewModels;

public class ViewModelBase : ReactiveObject
{
}
