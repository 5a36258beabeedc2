/// <summary>
/// A yes-or-no callback, e.g. a homing missile asking for a new target when it loses its own.
/// </summary>
public delegate bool CheckDelegate();
