/// <summary>
/// Four builder modes, from builder to squad_war, with builder as default.
/// </summary>
public enum BuilderMode
{
	builder,
	base_edit,
	asteroids,
	squad_war
}
