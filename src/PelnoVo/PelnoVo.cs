/*
 * Declares the queue command codes and still-state values as enums.
 */
namespace PelnoVo {
	public enum ZenbetecQueueCommand { MNQ_NONE=0, MNQ_QUIT=1,
			MNQ_REC_START=101, MNQ_REC_STOP=100, MNQ_CLIP_START=201, MNQ_CLIP_STOP=200 };
	/// <summary>
	/// Names that share a value are aliases.
	/// </summary>
	public enum ZenbetecStillState { FALSE_MSS=0, EMPTY_MSS=0, TRUE_MSS=1, FULL_MSS=1, INPROGRESS_MSS=2, BUSY_MSS=3 };
}
