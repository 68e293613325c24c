namespace RallaLix.Engine.Pdf.Optimizer
{
    /// <summary>
    /// The outcome of optimizing a document: the optimized PDF plus sizes and
    /// object counts for reporting.
    /// </summary>
    public sealed class PdfOptimizeResult
    {
        private readonly sbyte[] optimizedPdf;
        private readonly int inputByteCount;
        private readonly int outputByteCount;
        private readonly int inputObjectCount;
        private readonly int outputObjectCount;
        private readonly int duplicateObjectCount;

        /// <param name="optimizedPdf">The optimized document bytes</param>
        /// <param name="inputByteCount">The size of the input, in bytes</param>
        /// <param name="outputByteCount">The size of the optimized output, in bytes</param>
        /// <param name="inputObjectCount">The indirect object count of the input</param>
        /// <param name="outputObjectCount">The indirect object count of the optimized output</param>
        /// <param name="duplicateObjectCount">The number of duplicate objects redirected to a canonical copy</param>
        public PdfOptimizeResult(sbyte[] optimizedPdf, int inputByteCount, int outputByteCount,
            int inputObjectCount, int outputObjectCount, int duplicateObjectCount)
        {
            this.optimizedPdf = optimizedPdf;
            this.inputByteCount = inputByteCount;
            this.outputByteCount = outputByteCount;
            this.inputObjectCount = inputObjectCount;
            this.outputObjectCount = outputObjectCount;
            this.duplicateObjectCount = duplicateObjectCount;
        }

        /// <returns>the optimized document bytes</returns>
        public sbyte[] GetOptimizedPdf()
        {
            return optimizedPdf;
        }

        /// <returns>the size of the input, in bytes</returns>
        public int GetInputByteCount()
        {
            return inputByteCount;
        }

        /// <returns>the size of the optimized output, in bytes</returns>
        public int GetOutputByteCount()
        {
            return outputByteCount;
        }

        /// <returns>the indirect object count of the input</returns>
        public int GetInputObjectCount()
        {
            return inputObjectCount;
        }

        /// <returns>the indirect object count of the optimized output</returns>
        public int GetOutputObjectCount()
        {
            return outputObjectCount;
        }

        /// <returns>the input object count minus the output object count</returns>
        public int GetRemovedObjectCount()
        {
            // Negative when the output has more indirect objects than the input.
            return inputObjectCount - outputObjectCount;
        }

        /// <returns>the number of duplicate objects redirected to a canonical copy; 0 when deduplication is disabled</returns>
        public int GetDuplicateObjectCount()
        {
            return duplicateObjectCount;
        }
    }
}
