/*
 * Provides a variant of the built-in crypto provider whose symmetric factory also registers the
 * IDEA cipher when IdeaEnabled is set. GetDefaultInstance lazily creates one shared provider and
 * registers it as a global object. The nested MetaClass singleton creates providers of this type
 * and handles making it the default.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBIDEA;
using SBCryptoProv;
using SBCryptoProvBuiltIn;

using SBCryptoProvBuiltInSym;


namespace SBCryptoProvBuiltInEx
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInExtendedCryptoProvider : SBCryptoProvBuiltIn.TElBuiltInCryptoProvider 
	{
		/// <summary>
		/// Overrides the factory hook so this provider builds the extended symmetric factory rather
		/// than the base one.
		/// </summary>
		protected internal override object CreateSymmetricCryptoFactory()
		{
			object Result = new TElBuiltInExtendedSymmetricCryptoFactory();
			return Result;
		}
		
		public override SBCryptoProv.TElCustomCryptoProvider GetDefaultInstance()
		{
			// Lazily creates the shared instance on first call and registers it globally; later
			// calls return the same object.
			if (__Global.BuiltInCryptoProvEx == null)
			{
				__Global.BuiltInCryptoProvEx = new TElBuiltInExtendedCryptoProvider();
				SBUtils.__Global.RegisterGlobalObject(__Global.BuiltInCryptoProvEx);
			}
			
			SBCryptoProv.TElCustomCryptoProvider Result = __Global.BuiltInCryptoProvEx;
			return Result;
		}
		
		/// <summary>
		/// Static entry point that routes through the metaclass singleton, which calls
		/// DoSetAsDefault with itself.
		/// </summary>
		public static void SetAsDefault()
		{
			TElBuiltInExtendedCryptoProvider.MetaClass.fInstance.SetAsDefault();
		}
		
		public override SBCryptoProv.TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return TElBuiltInExtendedCryptoProvider.MetaClass.fInstance;
		}
		
		public TElBuiltInExtendedCryptoProvider() : base()
		{
		}
		
		public TElBuiltInExtendedCryptoProvider(SBCryptoProv.TElCustomCryptoProviderOptions Options) : base(Options)
		{
		}
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		new public class MetaClass : SBCryptoProvBuiltIn.TElBuiltInCryptoProvider.MetaClass
		{
			internal static readonly TElBuiltInExtendedCryptoProvider.MetaClass fInstance;
			
			public MetaClass():base()
			{
			}
			
			public static TElBuiltInExtendedCryptoProvider.MetaClass Instance
			{
				get
				{
					return fInstance;
				}
			}
			
			public override Type ActualType
			{
				get
				{
					return typeof(TElBuiltInExtendedCryptoProvider);
				}
			}

			/// <summary>
			/// The static constructor creates the single metaclass instance before Instance or
			/// SetAsDefault first use it.
			/// </summary>
			static MetaClass()
			{
				 fInstance = new MetaClass();
			}
			
			public override void SetAsDefault()
			{
				DoSetAsDefault(Instance);
			}
			
			public override object @new()
			{
				return new TElBuiltInExtendedCryptoProvider();
			}
			
			public override object @new(SBCryptoProv.TElCustomCryptoProviderOptions Options)
			{
				return new TElBuiltInExtendedCryptoProvider(Options);
			}
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class TElBuiltInExtendedSymmetricCryptoFactory : SBCryptoProvBuiltInSym.TElBuiltInSymmetricCryptoFactory 
	{
		protected internal override void RegisterDefaultClasses()
		{
			// Base registrations run first, so IDEA is added alongside the standard ciphers rather
			// than replacing them.
			base.RegisterDefaultClasses();
			// IDEA is registered only when the SBIDEA switch is on; otherwise the factory offers
			// just the base set.
			if (SBIDEA.__Global.IdeaEnabled)
			{
				RegisterClass(TElBuiltInIDEASymmetricCrypto.MetaClass.Instance);
			}
		}
	}
}
