/*
 * Kinds of change passed as ctype to OnUpdateQueueBookStatusChanged handlers.
 */
namespace bookutility
{
	public enum BookStatusChangeType
	{
		BSCT_ALL_CHAPTER_COUNT = 0,
		BSCT_UPDATE_DONE = 1,
		BSCT_UPDATE_RUNNING = 2,
	}
}
