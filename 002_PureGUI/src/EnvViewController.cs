using UnityEngine;

/**
 * Класс EnvViewController и все что наследуется от него:
 * представляют из себя MonoBehavior-скрипты, которые должны быть добавлены и присоединены к префабам с
 * 3D-моделью и настройками окружения для миссий(контроллеры уровней(неиспользуемые?), контроллеры локальных и глобальных карт)
 **/
public class EnvViewController : MonoBehaviour
{
	/// <summary>
	/// Assigned in the inspector. The private m_chessViewController field is never read here.
	/// </summary>
	public SceneChessViewController ChessViewController;	
	private bool m_chessViewInit = false;
	private SceneChessViewController m_chessViewController = null;

    public SceneChessViewController GetChessViewController()
    {
		// The missing-reference warning is logged only once, on the first call, and the field is
		// returned either way.
		if(m_chessViewInit == false)
		{
			m_chessViewInit = true;
			
			if(ChessViewController == null)
			{
				zalleZo.Warn(this, "!!! Cant Find ChessViewController ");
			}
		}
		return ChessViewController;
    }
}
