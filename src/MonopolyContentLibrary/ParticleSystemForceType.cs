namespace MonopolyContentLibrary
{
	/*	Must match enum FORCE_TYPE in System\particle_system.h */
	public enum ParticleSystemForceType : int
	{
		/// <summary>
		/// Explicit values keep the numbering fixed even if members are reordered.
		/// </summary>
		kParticleSystemForce_ConstantVelocity = 0x00000000,
		kParticleSystemForce_ConstantForce = 0x00000001,
		kParticleSystemForce_InverseSquareForce = 0x00000002,
	}
}
