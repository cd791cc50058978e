namespace Telrovel.Echelon
{
    /// <summary>
    /// The per-frame step that scenes, components and shapes swap between states.
    /// </summary>
    public delegate void UpdateDelegate ();
}
