/*
 * Tests the reader, which collects a writer's bar code pages, checks that they belong together,
 * decrypts and decompresses them, and runs their objects. Pages are fed with Scan, and passwords
 * are added before processing. ProcessBarcodes reports the good and bad object counts and the
 * message's data flags. Failure cases check the error codes for an incomplete set, mixed ids, a
 * corrupted page, a wrong password, an internal password and an unencrypted message. The same
 * message is also run from a file and from a memory block.
 */
using System.IO;
using System.Runtime.InteropServices;
using LANLETIX.DataCollection.EZConfig;
using Xunit;

public class ReaderTests
{
	/// <summary>
	/// AddBarcode returns the index of the page it accepted, so pages can arrive in any order and
	/// each return is checked against the index given.
	/// </summary>
	static void Scan(EZReader r, EZWriter w, params int[] pages)
	{
		foreach (int i in pages)
			Assert.Equal(i, r.AddBarcode(Shared.Page(w, i)));
	}

	[Fact]
	public void ReadsBackAnEncryptedCompressedMessage()
	{
		using (var w = Shared.Writer(3))
		using (var r = new EZReader())
		{
			int good, bad;
			EZC_DataFlags flags;
			r.AddPassword("other");
			// A wrong password added first does not block decryption once the right one is also
			// present.
			r.AddPassword("secret");
			// Pages arrive out of order as 2, 0, 1, yet the id 7 and the BEEP flag passed to
			// Shared.Writer are read back.
			Scan(r, w, 2, 0, 1);
			Assert.Equal(7, r.Id);
			Assert.Equal(EZC_BarcodeFlags.BEEP, r.LastBarcodeFlags);
			r.ProcessBarcodes(EZC_ExecFlags.MUST_DECRYPT_ALL, out good, out bad, out flags);
			Assert.Equal(1, good);
			Assert.Equal(0, bad);
			Assert.Equal(EZC_DataFlags.REBOOT, flags);
			Assert.Equal(0, r.ReturnCode);
			// After processing, GetLastObjectInfo describes object 3, the EasyXml text that
			// Shared.Writer adds third.
			var info = new ObjectInfo();
			r.GetLastObjectInfo(ref info);
			Assert.Equal(3, info.ObjNum);
			Assert.Equal("EASYXML", info.ObjType);
			Assert.Equal("\\Windows\\conf.xml", info.ObjDesc);
			string sent = Shared.Temp("sent"), received = Shared.Temp("received");
			w.SaveDataMsg(sent);
			// The message the reader reassembles must match the writer's data message byte for
			// byte.
			r.SaveDataMessage(received);
			Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
		}
	}

	[Fact]
	public void RefusesWrongSetsAndPasswords()
	{
		using (var w = Shared.Writer(3))
		using (var other = Shared.Writer(3))
		using (var r = new EZReader())
		{
			int good = 0, bad = 0;
			EZC_DataFlags flags;
			Scan(r, w, 0, 2);
			// With pages 0 and 2 of three scanned, one page remains, page 1 reports missing, and
			// processing fails as an incomplete set.
			Assert.Equal(1, r.NumberOfRemaining);
			Assert.False(r.GetBarcodeStatus(1));
			Shared.Fails(EZC_ErrValues.EZC_ERR_INCOMPLETE_SET, () => r.ProcessBarcodes(EZC_ExecFlags.NONE, out good, out bad, out flags));
			// A writer with a different id cannot add its page to this set.
			other.Id = 8;
			Shared.Fails(EZC_ErrValues.EZC_ERR_ID_MISMATCH, () => r.AddBarcode(Shared.Page(other, 1)));
			byte[] page = Shared.Page(w, 1);
			// Flipping the lowest bit of the last byte must make the page invalid, so the check
			// reaches the page's final byte.
			page[page.Length - 1] ^= 1;
			Shared.Fails(EZC_ErrValues.EZC_ERR_INVALID_BARCODE, () => r.AddBarcode(page));
			Scan(r, w, 1);
			// With only a wrong password, processing fails and counts one bad and no good.
			r.AddPassword("wrong");
			Shared.Fails(EZC_ErrValues.EZC_ERR_ENCRYPTION_BAD_PWD, () => r.ProcessBarcodes(EZC_ExecFlags.NONE, out good, out bad, out flags));
			Assert.Equal(0, good);
			Assert.Equal(1, bad);
		}
	}

	[Fact]
	public void InternalPasswordAndUnsecureMessagesNeedTheirFlags()
	{
		// An empty password makes the message carry an internal password: REJECT_INTERNAL_PWD
		// refuses it, and otherwise it runs with I_INTERNAL_PWD added to the data flags.
		using (var w = Shared.Writer(1, ""))
		using (var r = new EZReader())
		{
			int good, bad;
			EZC_DataFlags flags;
			Scan(r, w, 0);
			Shared.Fails(EZC_ErrValues.EZC_ERR_MSG_HAS_INTERNAL_PWD, () => r.ProcessBarcodes(EZC_ExecFlags.REJECT_INTERNAL_PWD, out good, out bad, out flags));
			r.ProcessBarcodes(EZC_ExecFlags.NONE, out good, out bad, out flags);
			Assert.Equal(EZC_DataFlags.REBOOT | EZC_DataFlags.I_INTERNAL_PWD, flags);
			// With encryption off the message is not secure; it runs only with ACCEPT_UNSECURE,
			// and then no object counts as good.
			w.Encryption = false;
			// Clear drops the scanned pages so that the re-encoded page can be added as index 0
			// again.
			r.Clear();
			Scan(r, w, 0);
			Shared.Fails(EZC_ErrValues.EZC_ERR_NOT_SECURE, () => r.ProcessBarcodes(EZC_ExecFlags.NONE, out good, out bad, out flags));
			r.ProcessBarcodes(EZC_ExecFlags.ACCEPT_UNSECURE, out good, out bad, out flags);
			Assert.Equal(0, good);
			Assert.Equal(EZC_DataFlags.REBOOT | EZC_DataFlags.I_UNSECURE_MODE, r.DataFlags);
		}
	}

	[Fact]
	public void RunsASavedMessageFromFileAndMemory()
	{
		using (var w = Shared.Writer())
		using (var r = new EZReader())
		{
			int good, bad;
			EZC_DataFlags flags;
			string file = Shared.Temp("msg");
			w.SaveDataMsg(file);
			r.AddPassword("secret");
			r.ProcessMessageFile(file, EZC_ExecFlags.NONE, out good, out bad, out flags);
			Assert.Equal(1, good);
			byte[] msg = File.ReadAllBytes(file);
			// ExecuteMessage reads from unmanaged memory, so the bytes are copied into an HGlobal
			// block that the finally frees even when an assertion throws.
			var block = Marshal.AllocHGlobal(msg.Length);
			try
			{
				Marshal.Copy(msg, 0, block, msg.Length);
				r.Clear();
				r.ExecuteMessage(block, msg.Length, EZC_ExecFlags.NONE, out good, out bad, out flags);
				Assert.Equal(EZC_DataFlags.REBOOT, flags);
				// One bit flipped in the middle of the message is reported as a bad password, not
				// as an invalid message.
				msg[msg.Length / 2] ^= 1;
				Marshal.Copy(msg, 0, block, msg.Length);
				Shared.Fails(EZC_ErrValues.EZC_ERR_ENCRYPTION_BAD_PWD, () => r.ExecuteMessage(block, msg.Length, EZC_ExecFlags.NONE, out good, out bad, out flags));
			}
			finally
			{
				Marshal.FreeHGlobal(block);
			}
		}
	}

	[Fact]
	public void SectionsNoPasswordOpensAreSkippedUnlessAllMustDecrypt()
	{
		using (var w = new EZWriter())
		using (var r = new EZReader())
		{
			int good, bad;
			EZC_DataFlags flags;
			var info = new ObjectInfo();
			w.EncryptionPwd = "secret";
			w.AddCommandLine("first", EZC_CmdFlags.NONE);
			// The sections after AddEncryption use a second password. With only "secret", the
			// reader runs "first", counts one bad and carries on, while MUST_DECRYPT_ALL turns
			// that into an error.
			w.AddEncryption("hidden", 1);
			w.AddCompression(9, 1);
			w.AddCommandLine("second", EZC_CmdFlags.NONE);
			Scan(r, w, 0);
			r.AddPassword("secret");
			r.ProcessBarcodes(EZC_ExecFlags.NONE, out good, out bad, out flags);
			Assert.Equal(1, bad);
			r.GetLastObjectInfo(ref info);
			Assert.Equal("first", info.ObjDesc);
			Shared.Fails(EZC_ErrValues.EZC_ERR_ENCRYPTION_BAD_PWD, () => r.ProcessBarcodes(EZC_ExecFlags.MUST_DECRYPT_ALL, out good, out bad, out flags));
			r.AddPassword("hidden");
			// With both passwords, both command lines run, and the last one is object 2 of type
			// CMDLINE.
			r.ProcessBarcodes(EZC_ExecFlags.MUST_DECRYPT_ALL, out good, out bad, out flags);
			Assert.Equal(2, good);
			r.GetLastObjectInfo(ref info);
			Assert.Equal(2, info.ObjNum);
			Assert.Equal("CMDLINE", info.ObjType);
			Assert.Equal("second", info.ObjDesc);
		}
	}
}
