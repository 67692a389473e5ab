/*
 * Lists the blend factors as fixed integer codes, zero through ten, with a final entry that holds
 * their count.
 */
using System.Linq;

namespace MonopolyContentLibrary
{
	/*  Must match enum BLEND_FACTOR from System\bitmap_brush_structs.h */
	public enum BlendFactor : int
	{
		// blend equations
		kBlendFactor_Zero						= 0x00, 
		kBlendFactor_One						= 0x01,
		kBlendFactor_SourceColor				= 0x02,
		kBlendFactor_InverseSourceColor			= 0x03,
		kBlendFactor_SourceAlpha				= 0x04,
		kBlendFactor_InverseSourceAlpha			= 0x05,
		kBlendFactor_DestinationAlpha			= 0x06,
		kBlendFactor_InverseDestinationAlpha	= 0x07,
		kBlendFactor_DestinationColor			= 0x08,
		kBlendFactor_InverseDestinationColor	= 0x09,
		kBlendFactor_SourceAlphaSaturation		= 0x0a,
								
		/// <summary>
		/// Equals the number of factors above, eleven, one past the last code.
		/// </summary>
		kBlendFactor_Total						= 0x0b
	}
}
