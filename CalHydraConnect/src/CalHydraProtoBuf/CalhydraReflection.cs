/*
 * Builds the Protocol Buffers file descriptor that the CalHydraProtoBuf message and enum types use
 * for reflection. The static constructor decodes an embedded base64 payload and passes it to
 * FileDescriptor.FromGeneratedCode with no dependency descriptors. It pairs the payload with the
 * CalHydraTrade and CalHydraMenuItem enums and with each message's CLR type, parser and property
 * names. The result is cached in a static field, and Descriptor only hands out that cached
 * instance.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
namespace CalHydraProtoBuf {

  /// <summary>
  /// Static holder, so the descriptor is built once per application domain, the first time the
  /// class is touched.
  /// </summary>
  internal static class CalhydraReflection {

    #region Descriptor
    /// <summary>
    /// Never observed unset, because the static constructor finishes before any caller can reach
    /// this getter.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor and never reassigned afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// If decoding or descriptor parsing throws here, type initialization fails, and every later
    /// access to Descriptor throws TypeInitializationException.
    /// </summary>
    static CalhydraReflection() {
      // The pieces are concatenated before decoding, so an edit to any one piece must leave the
      // joined text valid base64 and in step with the type list below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRQcm90by9jYWxoeWRyYS5wcm90byIHCgVFbXB0eSIfCg5Cb29sZWFuTWVz",
            "c2FnZRINCgV2YWx1ZRgBIAEoCCIeCg1TdHJpbmdNZXNzYWdlEg0KBXZhbHVl",
            "GAEgASgJIicKBVN0YXRlEg0KBWVycm9yGAEgASgIEg8KB21lc3NhZ2UYAiAB",
            "KAkiQgoPSW1FeHBvcnRNZXNzYWdlEh0KBXRyYWRlGAEgASgOMg4uQ2FsSHlk",
            "cmFUcmFkZRIQCghmaWxlbmFtZRgCIAEoCSJhCg1JbXBvcnRNZXNzYWdlEh0K",
            "BXRyYWRlGAEgASgOMg4uQ2FsSHlkcmFUcmFkZRILCgN1cHcYAiABKAkSFgoJ",
            "cGFyYW1hdGVyGAMgASgJSACIAQFCDAoKX3BhcmFtYXRlciJHCg9NZW51SXRl",
            "bU1lc3NhZ2USIwoIbWVudWl0ZW0YASABKA4yES5DYWxIeWRyYU1lbnVJdGVt",
            "Eg8KB3Zpc2libGUYAiABKAgiLQoMVHJhZGVNZXNzYWdlEh0KBXRyYWRlGAEg",
            "ASgOMg4uQ2FsSHlkcmFUcmFkZSIuCg1QbGFuZXNNZXNzYWdlEh0KBnBsYW5l",
            "cxgBIAMoCzINLlBsYW5lTWVzc2FnZSIsCgxQbGFuZU1lc3NhZ2USDAoEbmFt",
            "ZRgBIAEoCRIOCgZoZWlnaHQYAiABKAEqPgoNQ2FsSHlkcmFUcmFkZRIQCgxQ",
            "b3RhYmxld2F0ZXIQABIOCgpXYXN0ZXdhdGVyEAESCwoHSGVhdGluZxACKqUC",
            "ChBDYWxIeWRyYU1lbnVJdGVtEggKBE5vbmUQABIPCgtOZXdEb2N1bWVudBBu",
            "EhAKDE9wZW5Eb2N1bWVudBB4EhEKDFNhdmVEb2N1bWVudBCCARITCg5TYXZl",
            "RG9jdW1lbnRBcxCMARISCg1JbXBvcnROZXR3b3JrEJYBEhIKDUV4cG9ydFJl",
            "c3VsdHMQoAESEAoLUmVzZXRMYXlvdXQQ0gESDQoIU2hvd0hlbHAQ/gMSFAoP",
            "Q2hlY2tGb3JVcGRhdGVzEIgEEhcKElNob3dMaWNlbnNlTWFuYWdlchCSBBIZ",
            "ChRTaG93QWNjZXB0YW5jZVdpemFyZBCcBBIVChBTaG93Q2FsSHlkcmFJbmZv",
            "EKYEEhIKDUNsb3NlQ2FsSHlkcmEQ6AcyoQYKF0NhbEh5ZHJhUHJvdG9CdWZT",
            "ZXJ2aWNlEi0KEkdldENhbEh5ZHJhUnVubmluZxIGLkVtcHR5Gg8uQm9vbGVh",
            "bk1lc3NhZ2USMwoZVHJ5R2V0U3RhcnR1cEVycm9yTWVzc2FnZRIGLkVtcHR5",
            "Gg4uU3RyaW5nTWVzc2FnZRIkCgpHZXRWZXJzaW9uEgYuRW1wdHkaDi5TdHJp",
            "bmdNZXNzYWdlEiUKCkdldFZpc2libGUSBi5FbXB0eRoPLkJvb2xlYW5NZXNz",
            "YWdlEioKDlNldE1lbnVWaXNpYmxlEhAuTWVudUl0ZW1NZXNzYWdlGgYuU3Rh",
            "dGUSFgoEU2hvdxIGLkVtcHR5GgYuU3RhdGUSFgoESGlkZRIGLkVtcHR5GgYu",
            "U3RhdGUSGgoIU2h1dGRvd24SBi5FbXB0eRoGLlN0YXRlEiYKDEltcG9ydFBs",
            "YW5lcxIOLlBsYW5lc01lc3NhZ2UaBi5TdGF0ZRItChJHZXRQcm9qZWN0TW9k",
            "aWZpZWQSBi5FbXB0eRoPLkJvb2xlYW5NZXNzYWdlEigKDkdldFByb2plY3RO",
            "YW1lEgYuRW1wdHkaDi5TdHJpbmdNZXNzYWdlEiUKC09wZW5Qcm9qZWN0Eg4u",
            "U3RyaW5nTWVzc2FnZRoGLlN0YXRlEhwKCk5ld1Byb2plY3QSBi5FbXB0eRoG",
            "LlN0YXRlEh0KC1NhdmVQcm9qZWN0EgYuRW1wdHkaBi5TdGF0ZRInCg1TYXZl",
            "UHJvamVjdEFzEg4uU3RyaW5nTWVzc2FnZRoGLlN0YXRlEicKDUltcG9ydE5l",
            "dHdvcmsSDi5JbXBvcnRNZXNzYWdlGgYuU3RhdGUSMQoVSW1wb3J0TmV0d29y",
            "a0Zyb21GaWxlEhAuSW1FeHBvcnRNZXNzYWdlGgYuU3RhdGUSOQodRXhwb3J0",
            "Q2FsY3VsYXRpb25SZXN1bHRUb0ZpbGUSEC5JbUV4cG9ydE1lc3NhZ2UaBi5T",
            "dGF0ZRI4ChdFeHBvcnRDYWxjdWxhdGlvblJlc3VsdBINLlRyYWRlTWVzc2Fn",
            "ZRoOLlN0cmluZ01lc3NhZ2VCE6oCEENhbEh5ZHJhUHJvdG9CdWZiBnByb3Rv",
            "Mw=="));
      // The empty dependency array means the payload must be self-contained. The enum array and
      // the message info array are matched to the descriptor by position, so their order must
      // follow the order of declarations in the payload.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] { typeof(global::CalHydraProtoBuf.CalHydraTrade), typeof(global::CalHydraProtoBuf.CalHydraMenuItem), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.Empty), global::CalHydraProtoBuf.Empty.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.BooleanMessage), global::CalHydraProtoBuf.BooleanMessage.Parser, new[] { "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.StringMessage), global::CalHydraProtoBuf.StringMessage.Parser, new[] { "Value" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.State), global::CalHydraProtoBuf.State.Parser, new[] { "Error", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.ImExportMessage), global::CalHydraProtoBuf.ImExportMessage.Parser, new[] { "Trade", "Filename" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.ImportMessage), global::CalHydraProtoBuf.ImportMessage.Parser, new[] { "Trade", "Upw", "Paramater" }, new[] { "Paramater" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.MenuItemMessage), global::CalHydraProtoBuf.MenuItemMessage.Parser, new[] { "Menuitem", "Visible" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.TradeMessage), global::CalHydraProtoBuf.TradeMessage.Parser, new[] { "Trade" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.PlanesMessage), global::CalHydraProtoBuf.PlanesMessage.Parser, new[] { "Planes" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CalHydraProtoBuf.PlaneMessage), global::CalHydraProtoBuf.PlaneMessage.Parser, new[] { "Name", "Height" }, null, null, null, null)
          }));
    }
    #endregion

  }

}

#endregion Designer generated code
