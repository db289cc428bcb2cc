/*
 * Error code and message; built from a P31Error, only the message is set, and code stays 0.
 */
using Prime31;

public class FxError
{
	public int code;

	public string message;

	public FxError()
	{
	}

	public FxError(P31Error error)
	{
		message = error.message;
	}

	public override string ToString()
	{
		return string.Format("code: {0}, message: {1}", code, message);
	}
}
