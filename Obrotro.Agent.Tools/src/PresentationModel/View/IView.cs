namespace Obrotro.Agent.Tools.PresentationModel.View
{
    /// <summary>
    /// Matches the FrameworkElement DataContext property, so WPF elements implement it directly.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Defines the <see cref="DataContext"/> of the <see cref="IView"/>.
        /// </summary>
        object DataContext { get; set; }
    }
}
