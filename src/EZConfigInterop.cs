using System;

namespace LANLETIX.DataCollection.EZConfig{
	#region Enumerators
	[Flags] public enum EZC_CmdFlags {
		// General
		NONE							= 0x00000000,
		CMWAIT							= 0x00000001,		//wait till command is executed. Displays progress window
		CMHIDE							= 0x00000002		//Hide result balloon
	}

	[Flags] public enum EZC_FileFlags {
		// General
		NONE							= 0x00000000,
		EXECUTE							= 0x00000001,		//execute file
		WAIT							= 0x00000002,		//wait till executed file finished
		TEMPORARY						= 0x00000004,		//dont bother to write to flash. Use temporary disk locations
		MUSTEXIST						= 0x00000008,		//Must exist
		ATTR_RO							= 0x00000010,		//set attr_ro. ignored when writing temp. files
		ATTR_SYSTEM						= 0x00000020,		//set attr_system. ignored when writing temp. files
		ATTR_ARCHIVE					= 0x00000040,		//set attr_archive. ignored when writing temp. files
		ATTR_HIDDEN						= 0x00000080,		//set attr_hidden. ignored when writing temp. files
		/// <summary>
		/// OW_PROMPT equals OW_MASK, so a test like (flags &amp; OW_PROMPT) != 0 also matches
		/// OW_NEVER or OW_NEWER; compare (flags &amp; OW_MASK) with one value instead.
		/// </summary>
		OW_MASK							= 0x00000300,		//Mask.
		/// <summary>
		/// The OW_ values are a two-bit field inside OW_MASK, not separate flags: OW_NEVER |
		/// OW_NEWER gives 0x300, which is OW_PROMPT.
		/// </summary>
		OW_NEVER						= 0x00000100,		//IF the file does not exist, write it. Ignore otherwise
		OW_NEWER						= 0x00000200,		//Overwrite if the file does not exist or has older date
		OW_PROMPT						= 0x00000300		//(default)
	}

	[Flags] public enum EZC_BarcodeFlags {
		// General
		NONE							= 0x00000000,
		BEEP							= 0x00000001,		//Use this flag to add beep
		DISPMSG							= 0x00000002,		//Use this flag to add dispmsg progress indicator
	}

	[Flags] public enum EZC_DataFlags {
		// General
		NONE							= 0x00000000,
		REBOOT							= 0x00000001,		//reboot after sending
		DONTFINISH						= 0x00000002,		//dont create FINISH instruction
		MUST_DECRYPT_ALL				= 0x00000004,
		PROGDLG_HIDE					= 0x00000008,
		PROGDLG_FULLSCREEN				= 0x00000010,
		PROGDLG_NOCANCEL				= 0x00000020,

		//internal flags. for debugging purposes
		I_UNSECURE_MODE					= 0x00010000,		//skips encryption.
		I_COMPRESS_PARTIAL				= 0x00020000,		//compresses only selected part of the data
		I_ENCRYPT_PARTIAL				= 0x00040000,		//same
		I_INTERNAL_PWD					= 0x00080000,		//data contains internal pwd
	}

	[Flags] public enum EZC_EasyXmlFlags {
		// General
		NONE							= 0x00000000,
		/// <summary>
		/// MODE_ values share the two bits of MODE_MASK; read them as (flags &amp; MODE_MASK).
		/// MODE_OVERWRITE is zero, so it cannot be tested with a bitwise AND.
		/// </summary>
		MODE_MASK						= 0x00000006,		//mask for modes
		MODE_OVERWRITE					= 0x00000000,		//overwrite if conditions are satisfied
		MODE_MERGE						= 0x00000002,		//add value if conditions are satisfied
		MODE_TEMPORARY					= 0x00000004,		//Skip writing to flash. Force temporary
		MUSTEXIST						= 0x00000008,		//file must exist. Overwrite unconditionally
		ATTR_RO							= 0x00000010,
		ATTR_SYSTEM						= 0x00000020,
		ATTR_ARCHIVE					= 0x00000040,
		ATTR_HIDDEN						= 0x00000080,
		/// <summary>
		/// OW_ values are a field inside 0x700, not combinable bits; for example OW_NEVER |
		/// OW_NEWER gives 0x300, which is OW_PROMPT, and OW_ALWAYS is zero, so it is what remains
		/// when no OW_ value is set.
		/// </summary>
		OW_MASK							= 0x00000700,		//Overwrite mask. cannot have more than one option
		OW_ALWAYS						= 0x00000000,		//default (MODE_OVERWRITE)
		OW_NEVER						= 0x00000100,		//Never overwrite
		OW_NEWER						= 0x00000200,		//Overwrite only newer
		OW_PROMPT						= 0x00000300,		//Overwrite always at this stage. Same as OW_ALWAYS
		OW_MERGE						= 0x00000400,		//merge files using the merge algorithm (MERGE.INF)
	}

	[Flags] public enum EZC_ExecFlags {
		// General
		NONE							= 0x00000000,
		MUST_DECRYPT_ALL				= 0x00000001,		//all must be decrypted
		REJECT_INTERNAL_PWD				= 0x00000002,		//do not accept internal password mode
		ACCEPT_UNSECURE					= 0x00000004,		//accept unsecure mode
	}

	public enum BCE_UnderCut {
		NONE							= 0x00000000,
		DOTTED							= 0x00000001,
		SOLID							= 0x00000002
	}

	public enum BCE_Symbology {
		AZTEC							= 0x00000000,
		PDF								= 0x00000001
	}

	public enum EZC_ErrValues{
		EZC_OK									= 0x00000000,			/*Function successful*/
		//Generic errors
		EZC_ERR_UNKNOWN							= -1,
		EZC_ERR_MEMORY_ALLOCATION				= -2,
		EZC_ERR_INVALID_ARGUMENT				= -3,
		EZC_ERR_CREATE_FILE						= -4,
		EZC_ERR_WRITE_FILE						= -5,
		EZC_ERR_CLOSE_FILE						= -6,
		EZC_ERR_OPEN_FILE						= -7,
		EZC_ERR_READ_FILE						= -8,

		//Data errors
		EZC_ERR_INVALID_BARCODE					= -9,				//Corrupt data
		EZC_ERR_ID_MISMATCH						= -10,				//different config ID
		EZC_ERR_INCONSISTENT_SET				= -11,				//bad order. Data not consistent
		EZC_ERR_NOTHING_SCANNED					= -12,				//Timeout. nothing captured
		EZC_ERR_INCOMPLETE_SET					= -13,				//Some data still not captured (execute only)
		EZC_ERR_BARCODE_OVERFLOW				= -14,				//Leftover barcodes
		EZC_ERR_INVALID_SET_DATA				= -15,				//Invalid set data
		EZC_ERR_UNSUPPORTED_DATA_VER			= -16,				//EasyConfig data version not supported. cannot update
		EZC_ERR_UNSUPPORTED_BC_VER				= -17,				//Barcode version not supported. Cannot update

		EZC_ERR_CANNOT_START_PROCESS			= -18,				//Fail to run the command

		EZC_ERR_FILE_ASSOC_FAILED				= -19,				//Another .obj files became associated with the EasyConfig. Files are deleted.

		EZC_ERR_UNKNOWN_OBJECT_ID				= -20,				//unknow object type
		EZC_ERR_UNKNOWN_OBJECT_VERSION			= -21,				//object version unknown. It is older

		EZC_ERR_COMPRESSION_UNKNOWN				= -22,				//cant decompress
		EZC_ERR_COMPRESSION_CORRUPTION			= -23,				//decompression caused data corruption
		EZC_ERR_COMPRESSION_NOTWORTH			= -24,				//compressed file is larger. data cannot be compressed'

		EZC_ERR_ENCRYPTION_UNKNOWN				= -25,				//cant decrypt
		EZC_ERR_ENCRYPTION_BAD_PWD				= -26,				//bad password
		EZC_ERR_ENCRYPTION_BAD_INTPWD			= -27,				//data corrupted (internal password might be wrong)

		EZC_ERR_MSG_HAS_INTERNAL_PWD			= -28,				//rejecting internal password. retry
		EZC_ERR_INVALID_OBJFILE					= -29,				//cannot be used
		EZC_ERR_INVALID_OBJCMD					= -30,				//invalid command

		EZC_ERR_NOT_SECURE						= -31,				//dont accept unsecure'

		EZC_ERR_EMPTY_MESSAGE					= -32,				//nothing to execute'

		EZC_ERR_EASYXML_EXECUTION				= -33, 				//execution failed'
		EZC_ERR_FILE_MUST_EXIST					= -34, 				//file subject to execution must exist'
		EZC_ERR_OW_USERCANCELED					= -35,

		//BarcodeCreator errors ---100 - ***
		BCE_OK									= 0,
		BCE_ERR_UNKNOWN							= -101,
		BCE_ERR_MEMORY_ALLOCATION				= -102,
		BCE_ERR_INVALID_ARGUMENT				= -103,
		BCE_ERR_CREATE_FILE						= -104,
		BCE_ERR_WRITE_FILE						= -105,
		BCE_ERR_CLOSE_FILE						= -106,
		BCE_ERR_OPEN_FILE						= -107,
		BCE_ERR_READ_FILE						= -108,
		BCE_ERR_NO_DATA							= -109,	//Cannot perform operation. there is no data to encode
		BCE_ERR_NOT_YET_ENCODED					= -110, //Encode first
		BCE_ERR_ALREADY_ENCODED					= -111, //Already encoded, Warning
		BCE_ERR_ALREADY_SCALED					= -112, //Already scaled, Warning
		BCE_ERR_AZTEC_GENERATION				= -113,
		BCE_ERR_PNG_GENERATION					= -114,
		BCE_ERR_INVALID_BITDEPTH				= -115,
		BCE_ERR_ACCESSING_EZWRITER				= -116,
		BCE_ERR_INVALID_AZTEC					= -117,
	};

	/// <summary>
	/// Field order and the int types follow the parameter layout these values are passed in, so
	/// keep both unchanged.
	/// </summary>
	[Serializable]
	public struct BCE_AztecParams{
		public int flags;	//must be zero
		public int ecp;		//Error correction percentage
		public int menu;	//strict encoded data type
		public int rvideo;	//Reversed video

		public BCE_AztecParams(int flags, int ecp, int menu, int rvideo){
			this.flags = flags;
			this.ecp = ecp;
			this.menu = menu;
			this.rvideo = rvideo;
		}
	}
	#endregion Enumerators

}
