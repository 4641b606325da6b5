/// <summary>
/// Carousel layout.
/// </summary>
public enum CarouselType
{
    Horizontal
}
