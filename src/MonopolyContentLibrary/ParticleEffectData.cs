/*
 * Describes particle effects as plain data: emitters, effectors and geometry records, plus blend
 * settings. ParticleEffectData fills itself either from a raw binary file through its filename
 * constructor, or through ParticleEffectDataReader from an XNA content stream. Both loaders read
 * effectors, then geometry, then emitters, then the optional blend factors. The raw file also
 * carries a leading value and 44 extra bytes per emitter, which are skipped. Geometry records
 * reuse ParticleEffectorData, and apart from the two loaders the types hold no logic.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MonopolyContentLibrary
{
	/// <summary>
	/// One emitter's settings. Both loaders of ParticleEffectData fill its fields in the order they
	/// are declared, except m_mOrientation.
	/// </summary>
	public class ParticleEmitterData
	{
		public ParticleSystemShape m_shape;
		public Vector3 m_vPoint1;
		public Vector3 m_vPoint2;

		/// <summary>
		/// Neither loader reads this, so after loading it stays the identity matrix.
		/// </summary>
		public Matrix m_mOrientation = Matrix.Identity;

		public int m_iEmissionFrequency;
		public int m_iEmissionRate;

		public int m_iFlagSet;

		public short m_iEffectorSet;
		public short m_iGeometrySet;

		public int m_iR;
		public int m_iG;
		public int m_iB;
		public int m_iA;

		public float m_fDR;
		public float m_fDG;
		public float m_fDB;
		public float m_fDA;

		public float m_fDX;
		public float m_fDY;
		public float m_fDZ;
		public float m_fDXDeviance;
		public float m_fDYDeviance;
		public float m_fDZDeviance;

		public int m_iLifetime;
		public int m_iTexture;

		public float m_fScale;
		public float m_fDScale;

		/// <summary>
		/// Both loaders read these four timing values last in each emitter record, as 16-bit
		/// integers.
		/// </summary>
		public short m_iStartTime;
		public short m_iDuration;
		public short m_iLoopDelay;
		public short m_iNumLoops;

		public ParticleEmitterData()
		{
		}
	}

	/// <summary>
	/// A whole effect: duration, flags and blend mode plus three record lists. Each list has a
	/// count field beside it. A count of zero or less leaves the array null rather than empty, so
	/// callers must check the count or test for null before iterating.
	/// </summary>
	public class ParticleEffectData
	{
		public int m_iDuration;

		/// <summary>
		/// The two Blend fields are set only when this is true; otherwise they keep their field
		/// defaults.
		/// </summary>
		public bool m_bAlphaBlend;
		public Blend m_SrcGLBlend;
		public Blend m_DestGLBlend;

		public int m_iFlags;

		public ParticleEmitterData[] m_apEmitterList;
		public int m_iEmitterCount;
		public ParticleEffectorData[] m_apEffectorList;
		public int m_iEffectorCount;
		public ParticleEffectorData[] m_apGeometryList;
		public int m_iGeometryCount;

		public ParticleEffectData()
		{
		}

		/// <summary>
		/// Reads a little-endian binary file in a fixed order: leading value, effectors, geometry,
		/// emitters, blend. The stream has no markers, so one misread field shifts everything after
		/// it. A truncated file throws EndOfStreamException, and a missing file throws from
		/// FileStream; the using block closes the stream in either case.
		/// </summary>
		public ParticleEffectData(string filename)
		{
			using (BinaryReader fin = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read)))
			{
				// This first 32-bit value is read and discarded, and the content pipeline format
				// has no such value.
				fin.ReadInt32();
				m_iDuration = fin.ReadInt32();

				m_iFlags = fin.ReadInt32();

				// Each effector record is 57 bytes: shape 4, two points 24, force type 4, scalar
				// 4, force vector 12, one bool byte, and four shorts 8.
				m_iEffectorCount = fin.ReadInt32();
				if (m_iEffectorCount > 0)
				{
					m_apEffectorList = new ParticleEffectorData[m_iEffectorCount];
					for (Int32 loop = 0; loop < m_iEffectorCount; loop++)
					{
						m_apEffectorList[loop] = new ParticleEffectorData();
						ParticleEffectorData effector = m_apEffectorList[loop];

						// Enum fields are cast straight from the stored integer, with no range
						// check.
						effector.m_shape = (ParticleSystemShape)fin.ReadInt32();
						float x, y, z;
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						effector.m_vPoint1 = new Vector3(x, y, z);
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						effector.m_vPoint2 = new Vector3(x, y, z);

						effector.m_forceType = (ParticleSystemForceType)fin.ReadInt32();
						effector.m_fForceScalar = fin.ReadSingle();
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						effector.m_vForceVector = new Vector3(x, y, z);
						effector.m_bIgnoreOrientation = fin.ReadBoolean();
						effector.m_iStartTime = fin.ReadInt16();
						effector.m_iDuration = fin.ReadInt16();
						effector.m_iLoopDelay = fin.ReadInt16();
						effector.m_iNumLoops = fin.ReadInt16();
					}
				}

				// Geometry records use exactly the effector layout and are parsed into the same
				// type.
				m_iGeometryCount = fin.ReadInt32();
				if (m_iGeometryCount > 0)
				{
					m_apGeometryList = new ParticleEffectorData[m_iGeometryCount];
					for (Int32 loop = 0; loop < m_iGeometryCount; loop++)
					{
						m_apGeometryList[loop] = new ParticleEffectorData();
						ParticleEffectorData geometry = m_apGeometryList[loop];

						geometry.m_shape = (ParticleSystemShape)fin.ReadInt32();
						float x, y, z;
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						geometry.m_vPoint1 = new Vector3(x, y, z);
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						geometry.m_vPoint2 = new Vector3(x, y, z);

						geometry.m_forceType = (ParticleSystemForceType)fin.ReadInt32();
						geometry.m_fForceScalar = fin.ReadSingle();
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						geometry.m_vForceVector = new Vector3(x, y, z);
						geometry.m_bIgnoreOrientation = fin.ReadBoolean();
						geometry.m_iStartTime = fin.ReadInt16();
						geometry.m_iDuration = fin.ReadInt16();
						geometry.m_iLoopDelay = fin.ReadInt16();
						geometry.m_iNumLoops = fin.ReadInt16();
					}
				}


				// Each emitter record is 168 bytes: 44 up to and including the two set shorts, 16
				// for the colour integers, 40 for ten floats, 16 for lifetime, texture and the two
				// scales, 44 skipped, then 8 for the timing shorts.
				m_iEmitterCount = fin.ReadInt32();
				if (m_iEmitterCount > 0)
				{
					m_apEmitterList = new ParticleEmitterData[m_iEmitterCount];
					for (Int32 loop = 0; loop < m_iEmitterCount; loop++)
					{
						m_apEmitterList[loop] = new ParticleEmitterData();
						ParticleEmitterData emitter = m_apEmitterList[loop];

						emitter.m_shape = (ParticleSystemShape)fin.ReadInt32();
						float x, y, z;
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						emitter.m_vPoint1 = new Vector3(x, y, z);
						x = fin.ReadSingle();
						y = fin.ReadSingle();
						z = fin.ReadSingle();
						emitter.m_vPoint2 = new Vector3(x, y, z);

						emitter.m_iEmissionFrequency = fin.ReadInt32();
						emitter.m_iEmissionRate = fin.ReadInt32();

						emitter.m_iFlagSet = fin.ReadInt32();

						emitter.m_iEffectorSet = fin.ReadInt16();
						emitter.m_iGeometrySet = fin.ReadInt16();

						emitter.m_iR = fin.ReadInt32();
						emitter.m_iG = fin.ReadInt32();
						emitter.m_iB = fin.ReadInt32();
						emitter.m_iA = fin.ReadInt32();

						emitter.m_fDR = fin.ReadSingle();
						emitter.m_fDG = fin.ReadSingle();
						emitter.m_fDB = fin.ReadSingle();
						emitter.m_fDA = fin.ReadSingle();
						emitter.m_fDX = fin.ReadSingle();
						emitter.m_fDY = fin.ReadSingle();
						emitter.m_fDZ = fin.ReadSingle();
						emitter.m_fDXDeviance = fin.ReadSingle();
						emitter.m_fDYDeviance = fin.ReadSingle();
						emitter.m_fDZDeviance = fin.ReadSingle();
						emitter.m_iLifetime = fin.ReadInt32();
						emitter.m_iTexture = fin.ReadInt32();
						emitter.m_fScale = fin.ReadSingle();
						emitter.m_fDScale = fin.ReadSingle();

						// These 44 bytes are dropped, but they must still be consumed so the
						// timing shorts that follow line up.
						fin.ReadBytes(44);

						emitter.m_iStartTime = fin.ReadInt16();
						emitter.m_iDuration = fin.ReadInt16();
						emitter.m_iLoopDelay = fin.ReadInt16();
						emitter.m_iNumLoops = fin.ReadInt16();
					}
				}

				// The flag is a single byte; when it is false, no factor bytes follow and the file
				// ends here.
				m_bAlphaBlend = fin.ReadBoolean();
				if (m_bAlphaBlend)
				{
					// Each factor is one byte, cast to BlendFactor and mapped to the matching
					// Blend. Any value not listed, including SourceColor and InverseSourceColor,
					// falls back to SourceAlpha.
					BlendFactor blend = (BlendFactor)fin.ReadByte();
					switch (blend)
					{
						case BlendFactor.kBlendFactor_Zero:
							m_SrcGLBlend = Blend.Zero;
							break;
						case BlendFactor.kBlendFactor_One:
							m_SrcGLBlend = Blend.One;
							break;
						case BlendFactor.kBlendFactor_DestinationColor:
							m_SrcGLBlend = Blend.DestinationColor;
							break;
						case BlendFactor.kBlendFactor_InverseDestinationColor:
							m_SrcGLBlend = Blend.InverseDestinationColor;
							break;
						case BlendFactor.kBlendFactor_SourceAlpha:
							m_SrcGLBlend = Blend.SourceAlpha;
							break;
						case BlendFactor.kBlendFactor_InverseSourceAlpha:
							m_SrcGLBlend = Blend.InverseSourceAlpha;
							break;
						case BlendFactor.kBlendFactor_DestinationAlpha:
							m_SrcGLBlend = Blend.DestinationAlpha;
							break;
						case BlendFactor.kBlendFactor_InverseDestinationAlpha:
							m_SrcGLBlend = Blend.InverseDestinationAlpha;
							break;
						case BlendFactor.kBlendFactor_SourceAlphaSaturation:
							m_SrcGLBlend = Blend.SourceAlphaSaturation;
							break;

						default:
							m_SrcGLBlend = Blend.SourceAlpha;
							break;
					}

					// The destination factor maps the same way but falls back to
					// InverseSourceAlpha. Its list has the SourceColor cases in place of the
					// DestinationColor ones. With both fallbacks, the result is ordinary alpha
					// blending.
					BlendFactor blend2 = (BlendFactor)fin.ReadByte();
					switch (blend2)
					{
						case BlendFactor.kBlendFactor_Zero:
							m_DestGLBlend = Blend.Zero;
							break;
						case BlendFactor.kBlendFactor_One:
							m_DestGLBlend = Blend.One;
							break;
						case BlendFactor.kBlendFactor_SourceColor:
							m_DestGLBlend = Blend.SourceColor;
							break;
						case BlendFactor.kBlendFactor_InverseSourceColor:
							m_DestGLBlend = Blend.InverseSourceColor;
							break;
						case BlendFactor.kBlendFactor_SourceAlpha:
							m_DestGLBlend = Blend.SourceAlpha;
							break;
						case BlendFactor.kBlendFactor_InverseSourceAlpha:
							m_DestGLBlend = Blend.InverseSourceAlpha;
							break;
						case BlendFactor.kBlendFactor_DestinationAlpha:
							m_DestGLBlend = Blend.DestinationAlpha;
							break;
						case BlendFactor.kBlendFactor_InverseDestinationAlpha:
							m_DestGLBlend = Blend.InverseDestinationAlpha;
							break;
						case BlendFactor.kBlendFactor_SourceAlphaSaturation:
							m_DestGLBlend = Blend.SourceAlphaSaturation;
							break;

						default:
							m_DestGLBlend = Blend.InverseSourceAlpha;
							break;
					}
				}
			}
		}
	}

	/// <summary>
	/// One effector or geometry record: a shape with two points, a force type with a scalar and a
	/// vector, an orientation flag, and four timing shorts.
	/// </summary>
	public class ParticleEffectorData
	{
		public ParticleSystemShape m_shape;
		public Vector3 m_vPoint1;
		public Vector3 m_vPoint2;

		public ParticleSystemForceType m_forceType;
		public float m_fForceScalar;

		public Vector3 m_vForceVector;
		public bool m_bIgnoreOrientation;

		public short m_iStartTime;
		public short m_iDuration;
		public short m_iLoopDelay;
		public short m_iNumLoops;

		public ParticleEffectorData()
		{
		}
	}

	/// <summary>
	/// Reads the same fields in the same order from an XNA content stream, but with no leading
	/// value, no 44-byte gap in emitters, and Blend values read directly rather than mapped from
	/// bytes. existingInstance is ignored, and every call returns a new object.
	/// </summary>
	public class ParticleEffectDataReader : ContentTypeReader<ParticleEffectData>
	{
		protected override ParticleEffectData Read(ContentReader input, ParticleEffectData existingInstance)
		{
			ParticleEffectData particle = new ParticleEffectData();

			particle.m_iDuration = input.ReadObject<Int32>();

			particle.m_iFlags = input.ReadObject<Int32>();

			// As in the file loader, a count of zero or less leaves the list null.
			particle.m_iEffectorCount = input.ReadObject<Int32>();
			if (particle.m_iEffectorCount > 0)
			{
				particle.m_apEffectorList = new ParticleEffectorData[particle.m_iEffectorCount];
				for (Int32 loop = 0; loop < particle.m_iEffectorCount; loop++)
				{
					particle.m_apEffectorList[loop] = new ParticleEffectorData();
					ParticleEffectorData effector = particle.m_apEffectorList[loop];

					effector.m_shape = input.ReadObject<ParticleSystemShape>();
					effector.m_vPoint1 = input.ReadObject<Vector3>();
					effector.m_vPoint2 = input.ReadObject<Vector3>();
					effector.m_forceType = input.ReadObject<ParticleSystemForceType>();
					effector.m_fForceScalar = input.ReadObject<float>();
					effector.m_vForceVector = input.ReadObject<Vector3>();
					effector.m_bIgnoreOrientation = input.ReadObject<bool>();
					effector.m_iStartTime = input.ReadObject<short>();
					effector.m_iDuration = input.ReadObject<short>();
					effector.m_iLoopDelay = input.ReadObject<short>();
					effector.m_iNumLoops = input.ReadObject<short>();
				}
			}

			particle.m_iGeometryCount = input.ReadObject<Int32>();
			if (particle.m_iGeometryCount > 0)
			{
				particle.m_apGeometryList = new ParticleEffectorData[particle.m_iGeometryCount];
				for (Int32 loop = 0; loop < particle.m_iGeometryCount; loop++)
				{
					particle.m_apGeometryList[loop] = new ParticleEffectorData();
					ParticleEffectorData geometry = particle.m_apGeometryList[loop];

					geometry.m_shape = input.ReadObject<ParticleSystemShape>();
					geometry.m_vPoint1 = input.ReadObject<Vector3>();
					geometry.m_vPoint2 = input.ReadObject<Vector3>();
					geometry.m_forceType = input.ReadObject<ParticleSystemForceType>();
					geometry.m_fForceScalar = input.ReadObject<float>();
					geometry.m_vForceVector = input.ReadObject<Vector3>();
					geometry.m_bIgnoreOrientation = input.ReadObject<bool>();
					geometry.m_iStartTime = input.ReadObject<short>();
					geometry.m_iDuration = input.ReadObject<short>();
					geometry.m_iLoopDelay = input.ReadObject<short>();
					geometry.m_iNumLoops = input.ReadObject<short>();
				}
			}


			particle.m_iEmitterCount = input.ReadObject<Int32>();
			if (particle.m_iEmitterCount > 0)
			{
				particle.m_apEmitterList = new ParticleEmitterData[particle.m_iEmitterCount];
				for (Int32 loop = 0; loop < particle.m_iEmitterCount; loop++)
				{
					particle.m_apEmitterList[loop] = new ParticleEmitterData();
					ParticleEmitterData emitter = particle.m_apEmitterList[loop];

					emitter.m_shape = input.ReadObject<ParticleSystemShape>();
					emitter.m_vPoint1 = input.ReadObject<Vector3>();
					emitter.m_vPoint2 = input.ReadObject<Vector3>();

					emitter.m_iEmissionFrequency = input.ReadObject<Int32>();
					emitter.m_iEmissionRate = input.ReadObject<Int32>();

					emitter.m_iFlagSet = input.ReadObject<Int32>();

					emitter.m_iEffectorSet = input.ReadObject<Int16>();
					emitter.m_iGeometrySet = input.ReadObject<Int16>();

					emitter.m_iR = input.ReadObject<Int32>();
					emitter.m_iG = input.ReadObject<Int32>();
					emitter.m_iB = input.ReadObject<Int32>();
					emitter.m_iA = input.ReadObject<Int32>();

					emitter.m_fDR = input.ReadObject<float>();
					emitter.m_fDG = input.ReadObject<float>();
					emitter.m_fDB = input.ReadObject<float>();
					emitter.m_fDA = input.ReadObject<float>();
					emitter.m_fDX = input.ReadObject<float>();
					emitter.m_fDY = input.ReadObject<float>();
					emitter.m_fDZ = input.ReadObject<float>();
					emitter.m_fDXDeviance = input.ReadObject<float>();
					emitter.m_fDYDeviance = input.ReadObject<float>();
					emitter.m_fDZDeviance = input.ReadObject<float>();
					emitter.m_iLifetime = input.ReadObject<Int32>();
					emitter.m_iTexture = input.ReadObject<Int32>();
					emitter.m_fScale = input.ReadObject<float>();
					emitter.m_fDScale = input.ReadObject<float>();

					// Here the timing shorts follow the scales directly, unlike in the raw file
					// format.
					emitter.m_iStartTime = input.ReadObject<Int16>();
					emitter.m_iDuration = input.ReadObject<Int16>();
					emitter.m_iLoopDelay = input.ReadObject<Int16>();
					emitter.m_iNumLoops = input.ReadObject<Int16>();
				}
			}

			// The Blend values are read only when the flag is true, so the writer must have
			// written them under the same condition.
			particle.m_bAlphaBlend = input.ReadObject<bool>();
			if (particle.m_bAlphaBlend)
			{
				particle.m_SrcGLBlend = input.ReadObject<Blend>();
				particle.m_DestGLBlend = input.ReadObject<Blend>();
			}

			return particle;
		}
	}
}
