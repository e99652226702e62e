namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Maps between the data models and the gRPC messages.
    /// </summary>
    public interface IMessageMapper
    {
        /// <summary>
        /// Maps the source into a new instance of the destination type.
        /// </summary>
        DstType Map<SrcType, DstType>(SrcType source);

        /// <summary>
        /// Maps the source into the given destination instance and returns it.
        /// </summary>
        DstType Map<SrcType, DstType>(SrcType source, DstType destination);
    }
}
