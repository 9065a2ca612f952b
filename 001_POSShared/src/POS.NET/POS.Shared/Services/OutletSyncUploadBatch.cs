/*
 * Chooses the leading run of pending operations for one upload. It takes at most 250 operations
 * and keeps their order. It stops at the first operation that would push the size estimate past
 * the byte budget, which is 8 MiB by default.
 */
using System.Text.Json;

using POS.Shared.Dtos;

namespace POS.Shared.Services
{
    public static class OutletSyncUploadBatch
    {
        public static List<OutletSyncOperationDto> Select(IReadOnlyList<OutletSyncOperationDto> operations, int byteBudget = 8 * 1024 * 1024)
        {
            if (byteBudget < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(byteBudget));
            }

            var result = new List<OutletSyncOperationDto>();
            // The estimate starts with 4096 bytes of overhead and adds each operation's UTF-8 JSON
            // length plus one.
            long estimatedBytes = 4096;
            foreach (var operation in operations.Take(250))
            {
                long size = JsonSerializer.SerializeToUtf8Bytes(operation).Length + 1;
                // The first operation is always taken, even when it exceeds the budget alone. For
                // example, with a budget of 10000 and sizes 5001 and 2001: 4096 + 5001 = 9097
                // fits, and 9097 + 2001 = 11098 stops.
                if (result.Count > 0 && estimatedBytes + size > byteBudget)
                {
                    break;
                }

                result.Add(operation);
                estimatedBytes += size;
            }

            return result;
        }
    }
}
