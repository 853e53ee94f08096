using UnityEngine;

namespace Melvezo
{
	public class EditorCommandProtocol : MessageProtocol
	{
		public const int DEFAULT_PORT = 54321;

		//--------------------------------------------------------------------

		public EditorCommandProtocol()
		{
			// NOTE: PayloadKind에 맞게 Request / Push를 구분하는 것은 Message의 부모로 판단할 수 있지만,
			// NOTE: Direction의 경우는 일일이 인자를 넣어줘야 한다.

			// 로그
			Add<MessageLogOutput.Log>(MessageDirection.Both);

			// 변수 Watcher
			Add<Watcher.VariablesListed>(MessageDirection.Both);
			Add<Watcher.VariableEdited>(MessageDirection.Both);
			Add<Watcher.ExecuteCommandLine>(MessageDirection.Both);
			Add<Watcher.Reporting>(MessageDirection.Both);

			// 커맨드 Watcher
			Add<DevCommandManager.CommandAdded>(MessageDirection.Both);
			Add<DevCommandManager.CommandRemoved>(MessageDirection.Both);
			Add<DevCommandManager.ExecuteCommandLineCall>(MessageDirection.Both);
			Add<DevCommandManager.SaveFileCall>(MessageDirection.Both);

			// Ids follow the order of the Add calls, and Finish hashes them. Both ends must add
			// the same types, with the same directions, in the same order, or the handshake is
			// rejected.
			Finish();
		}
	}
}
