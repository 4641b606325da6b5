using System.Collections;

namespace EVDENIX.Unity
{
/// <summary>
/// Published by ParseManager when a request failed; m_dic is the error ({code, error, url, ...}).
/// </summary>
public class ParseFailedEvent
{
	public IDictionary m_dic;

	public ParseFailedEvent(IDictionary p_dic)
	{
		m_dic = p_dic;
	}
}

} // namespace
