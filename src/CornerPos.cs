/// <summary>
/// Where a level sits on the championship map (type of ChampLevel.Corner). The scripts only
/// declare the field, so no values are known.
/// </summary>
public enum CornerPos
{
}
