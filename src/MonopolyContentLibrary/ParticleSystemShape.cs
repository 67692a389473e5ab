using System.Linq;

namespace MonopolyContentLibrary
{
	/*  Must match enum PARTICLE_SYSTEM_SHAPE from System\gameSystem_structs.h */
	public enum ParticleSystemShape : int
	{
		/// <summary>
		/// -1 lies outside the range 0 to 8 used by the real shapes.
		/// </summary>
		kParticleSystemShape_Invalid	= -1,
		kParticleSystemShape_Point		= 0x00000000,	/*!< Emits particle in direction of velocity ( emission types.ignored).*/
		kParticleSystemShape_Line		= 0x00000001,	/*!< Line emission shape (emission types.ignored). */
		kParticleSystemShape_Plane		= 0x00000002,	/*!< Plane emission shape (emission type ignored).*/
		kParticleSystemShape_Box		= 0x00000003,	/*!< Box emission volume. */
		kParticleSystemShape_Circle		= 0x00000004,	/*!< Volume emission on an X Z plane (cartesian) only. */
		kParticleSystemShape_Disk		= 0x00000005,	/*!< Volume emission in the shape of a disk on an X Z plane (cartesian) only. */
		kParticleSystemShape_Cylinder	= 0x00000006,	/*!< Volume emission in the shape of a cylinder on an X Z plane (cartesian) only. */
		kParticleSystemShape_Sphere		= 0x00000007,	/*!< Spherical position emission with center of sphere = emitter position. */
		/// <summary>
		/// Universal is the highest value, so valid shapes span 0 to 8 without gaps.
		/// </summary>
		kParticleSystemShape_Universal	= 0x00000008,	/*!< Universal position, all control over position is from position extrusions of the emission mode or from world state. */
	}
}
