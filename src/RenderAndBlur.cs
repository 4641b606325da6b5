/// <summary>
/// Screen treatment behind popups. Nothing is rendered here, so it keeps only the state: whether
/// the screen behind is blurred, and in which mode.
/// </summary>
public static class RenderAndBlur
{
	public static bool Blurring { get; private set; }
	public static BlurMode Mode { get; private set; }

	/// <summary>
	/// The NoBlur modes leave the screen clear.
	/// </summary>
	public static void BlurScreen(BlurMode p_mode)
	{
		Mode = p_mode;
		Blurring = p_mode == BlurMode.Normal || p_mode == BlurMode.Dark || p_mode == BlurMode.InBattle;
	}

	public static void BlurStop()
	{
		Blurring = false;
		Mode = BlurMode.NoBlur;
	}
}
