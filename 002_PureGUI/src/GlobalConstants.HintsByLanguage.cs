/*
 * Builds, once, the localized text the game shows: per-language lists of gameplay tips and
 * per-language tables of loading and popup messages. The static constructor of HintsStrings fills
 * two local dictionaries keyed by short language codes, then publishes them through Hints and
 * PreloaderMessages. Callers look up a language code first, then a tip index or a message key. The
 * runtime runs this constructor once, before the first access to any static member of
 * HintsStrings. The two published dictionaries are the shared state every reader sees, and both
 * hold the same twelve language codes.
 */
using System.Collections.Generic;

static public partial class GlobalConstants {

	static public partial class HintsStrings{
		/// <summary>
		/// A static constructor takes no parameters and no access modifier, and the runtime calls
		/// it itself. If any Add below throws, the runtime wraps the error in
		/// TypeInitializationException. Every later touch of HintsStrings then throws again, so one
		/// bad entry disables all of this text, not only its own language. While the constructor
		/// runs, other threads that reach HintsStrings wait for it to finish.
		/// </summary>
		static HintsStrings(){
			// Maps a language code to an ordered list of tips. Keys use the default string
			// comparer, which is ordinal and case-sensitive. So "EN" or "en-US" finds nothing; a
			// caller must pass exactly one of the codes added here, such as "en" or "ptbr".
			Dictionary<string, List<string>> hints = new Dictionary<string, List<string>>();
			// Each language list holds seventeen tips in the same order as the other lists, so one
			// index picks the same tip in every language. For example, index 6, the seventh entry,
			// is the wall-destroying tip in all twelve lists. Adding a tip to one list without the
			// others breaks this line-up for every later index.
			hints.Add("ru", new List<string>{
				"Боевые единицы из КОСМОПОРТА используются только для нападения. Они не защищают вашу базу.",
				"Активный ЩИТ защищает вашу базу от нападения соперников.",
				"Если вы совершите нападение на базу других игроков во время активного ЩИТА, вы теряете его.",
				"Вы не теряете ЩИТ, когда проходите миссии кампании.",
				"Все МИНЫ скрыты от нападающего на вас противника и обнаруживают себя только при приближении к ним вражеских боевых единиц.",
				"ШТОРМ очень крепкий боец. Используйте их для отвлечения обороны соперника.",
				"C4 ПАУК невероятно эффективен для уничтожения стен.",
				"ОСА наносит двойной урон по всем ресурсным зданиям.",
				"Вы можете завершать битву досрочно и остаться победителем, если заработали хотя бы одну звезду.",
				"РЕВАНШ недоступен против игроков, на которых вы нападали первым.",
				"Очищая базу от обломков, вы можете найти РЕДМИН.",
				"Новые уровни КОМАНДНОГО ЦЕНТРА открывают доступ к новым технологиям и улучшению уже доступных вам строений.",
				"Вы автоматически получите активный ЩИТ, если соперник уничтожит вашу базу.",
				"РЕМОНТНЫЙ КОРАБЛЬ возвращает поврежденные наземные боевые единицы в строй. Но сам не атакует соперника.",
				"SS8 ГРОМ настолько мощный, что ему не страшна, смертельная для всех остальных бойцов, ЭЛЕКТРОННАЯ МИНА.",
				"Расходуя РЕДМИН, вы можете моментально завершать производство боевых единиц или строительство зданий.",
				"Приложите и держите 4 пальца на экране, чтобы сразу отправить сообщение в службу поддержки."
			});
			// Dictionary.Add throws ArgumentException on a duplicate key, so each language code
			// can be added only once. A second "en" here would abort the whole constructor and
			// leave HintsStrings unusable.
			hints.Add("en", new List<string>{
				"Units from the SPACEPORT can be used for attack only. They do not defend your base.",
				"An active SHIELD protects your base against all attacks.",
				"If you attack another players' base while your SHIELD is active, you lose it.",
				"You do not lose your SHIELD during campaign missions.",
				"All MINES are hidden from the attacking player and become visible only when combat units approach them.",
				"STORM is quite the hardy solder. Use it to distract enemy defenses.",
				"The C4 ROACH is incredibly efficient for destroying walls.",
				"The WASP deals double damage to all resource buildings.",
				"You can end a battle early and win if you have earned at least one star.",
				"You cannot use REVENGE against players that you have attacked first.",
				"One way to find REDMIN is to clear debris from your base.",
				"The COMMAND CENTER upgrade unlocks new technologies and upgrades for already available buildings.",
				"You will receive an active SHIELD for free if an enemy destroys your base.",
				"The REPAIR SHIP brings damaged ground combat units back to the battlefield. But it does not attack the enemy.",
				"The SS8 THUNDER is so powerful that it is not afraid of the ELECTRONIC WARFARE mine, which is deadly to all other combat units.",
				"Spend REDMIN to build units or buildings instantly.",
				"Place 4 fingers on screen for 4 seconds to send instant support email."
			});
			// Tips are chosen by position, not by key, so list order is the contract. The last
			// entry in every list is the four-finger support tip, so indexing Count - 1 returns it
			// in each language.
			hints.Add("ko", new List<string>{
				"우주 공항의 유닛은 공격에만 사용할 수 있습니다. 기지를 방어할 수 없습니다.",
				"능동 보호막은 모든 적으로부터 기지를 보호합니다.",
				"보호막이 활성화된 상태에서 다른 플레이어의 기지를 공격하면 보호막을 잃게 됩니다.",
				"캠페인 미션 중 보호막을 잃지 않습니다.",
				"모든 지뢰는 공격 플레이어가 볼 수 없으며 전투 유닛이 접근할 때만 보입니다.",
				"벌컨은 매우 강력한 전투 유닛입니다. 벌컨을 사용하여 적의 방어를 교란하세요.",
				"C4 로치는 벽을 파괴하는 데 매우 효율적입니다.",
				"와스프는 모든 자원 건물에 두 배의 피해를 줍니다.",
				"최소한 별 하나를 받으면 전투를 빨리 이길 수 있습니다.",
				"자신이 먼저 공격한 플레이어를 복수할 수 없습니다.",
				"레드민을 찾는 한 가지 방법은 기지에서 잔해를 치우는 것입니다. ",
				"지휘 센터 업그레이드는 기존 건물에 대한 새로운 기술과 업그레이드를 잠금 해제합니다.",
				"적이 기지를 파괴하면 무료로 활성 보호막을 받습니다.",
				"수리선이 피해를 입은 지상 전투 유닛을 전장으로 돌려보냅니다. 하지만 적을 공격하지 않습니다.",
				"SS8 썬더는 매우 강력하여 다른 전투 유닛에 치명적인 전자전 지뢰를 두려워하지 않습니다.",
				"레드민을 사용하여 유닛이나 건물을 신속히 만드세요.",
				"화면에 손가락 네 개를 4초 동안 누르고 바로 지원 이메일을 보내세요."
			});
			// Several lists contain non-ASCII characters such as umlauts or non-Latin scripts. The
			// source file must be saved in an encoding the compiler reads correctly, such as
			// UTF-8, for these literals to become the intended text.
			hints.Add("de", new List<string>{
				"Einheiten des RAUMFAHRTZENTRUMS können nur für Angriffe genutzt werden. Sie verteidigen deine Basis nicht.",
				"Ein aktiver SCHILD beschützt deine Basis vor allen Angriffen.",
				"Wenn du die Basis eines anderen Spielers angreifst, während dein SCHILD aktiv ist, verlierst du ihn.",
				"Während Einsatzmissionen verlierst du deinen SCHILD nicht.",
				"Alle MINEN bleiben vor Angreifern verborgen und werden erst sichtbar, wenn sich Kampfeinheiten nähern.",
				"STURM ist eine ziemlich widerstandsfähige Lötmaschine. Nutze sie, um feindliche Verteidigungen abzulenken.",
				"Die C4-SPINNE ist bei der Zerstörung von Mauern unglaublich effizient.",
				"Die WESPE fügt allen Ressourcengebäuden doppelten Schaden zu.",
				"Du kannst einen Kampf schon frühzeitig beenden, wenn du dir mindestens einen Stern verdient hast.",
				"Du kannst bei Spielern, die du zuerst angegriffen hast, keine REVANCHE verwenden.",
				"Wenn du Trümmer von deiner Basis entfernst, kannst du REDMIN finden.",
				"Das Aufrüsten der KOMMANDOZENTRALE schaltet neue Technologien und Upgrades für bereits verfügbare Gebäude frei.",
				"Du erhältst kostenlos einen aktiven SCHILD, wenn ein Feind deine Basis zerstört.",
				"Das REPARATURSCHIFF sorgt dafür, dass beschädigte Bodenkampfeinheiten wieder auf das Schlachtfeld zurückkehren. Es greift allerdings keine Feinde an.",
				"Der SS8-DONNER ist so stark, dass er sich nicht vor der Mine zur ELEKTRONISCHEN KAMPFFÜHRUNG fürchtet, die für jede andere Kampfeinheit tödlich wäre.",
				"Gib REDMIN aus, um sofort Einheiten oder Gebäude zu bauen.",
				"Lege 4 Sekunden lang 4 Finger auf den Bildschirm, um eine sofortige Support-E-Mail zu senden"
			});
			// A tip index must lie between 0 and Count - 1, which is 0 to 16 for every list here.
			// An index of 17, or a negative one, makes the List indexer throw
			// ArgumentOutOfRangeException.
			hints.Add("fr", new List<string>{
				"Les unités en provenance du CENTRE SPATIAL ne peuvent être utilisées qu'en attaque. Elles ne défendent pas votre base.",
				"Un BOUCLIER actif protège votre base de toutes les attaques.",
				"Si vous attaquez la base d'un autre joueur alors que votre BOUCLIER est actif, vous le perdez.",
				"Vous ne perdez pas votre BOUCLIER lors des missions de la campagne.",
				"Toutes les MINES sont cachées du joueur attaquant et deviennent visibles seulement lorsque des unités de combat s'en approchent.",
				"STORM est un soldat tout aussi résistant qu'intrépide ! Faites appel à lui pour créer une diversion parmi les défenses ennemies.",
				"Le CAFARD C4 est incroyablement efficace pour détruire des murs.",
				"La GUÊPE inflige le double de dégâts à tous les bâtiments de ressources.",
				"Vous pouvez mettre fin à une bataille rapidement et l'emporter si vous avez gagné au moins une étoile.",
				"Vous ne pouvez pas utiliser la VENGEANCE contre les joueurs que vous avez attaqués en premier.",
				"Vous pouvez trouver des REDMINS en nettoyant les débris autour de votre base.",
				"L'amélioration du CENTRE DE COMMANDEMENT déverrouille de nouvelles technologies et améliorations pour les bâtiments déjà disponibles.",
				"Vous recevrez gratuitement un BOUCLIER actif si un ennemi détruit votre base.",
				"Le VAISSEAU RÉPARATEUR ramène les unités de combat de terrain endommagées sur le champ de bataille. Mais il n'attaque pas l'ennemi.",
				"Le TONNERRE SS8 est si puissant qu'il ne craint pas la MINE DE GUERRE ÉLECTRONIQUE, qui est mortelle pour toutes les autres unités de combat.",
				"Dépensez des REDMINS pour construire des unités ou bâtiments instantanément.",
				"Placez 4 doigts sur l'écran pendant 4 secondes pour envoyer un email de support instantanément."
			});
			// Japanese entries mark names with full-width brackets where other languages use
			// capitals. Every entry is stored verbatim; nothing here changes case, markup or
			// punctuation.
			hints.Add("ja", new List<string>{
				"「宇宙港」からのユニットは攻撃にのみ使用されます。基地の防衛には参加しません。",
				"起動している「シールド」は基地を全ての攻撃から守ってくれます。",
				"「シールド」起動中に他のプレイヤーの基地を攻撃すると、シールドが消えてしまいます。",
				"キャンペーンミッション中は「シールド」は消えません。",
				"どの「地雷」も攻撃してくるプレイヤーからは隠れており、戦闘ユニットが接近しないと相手には見えません。",
				"「ストーム」は中々耐久力の高い兵士です。敵の防衛力の注意の引き付け役に使用しましょう。",
				"「C4 ローチ」は防壁の破壊に非常に有効です。",
				"「ワスプ」は資源関連の建物に対し2倍のダメージを与えます。",
				"星を最低 1 つ獲得すれば、戦闘を早めに終了させて勝利を確定できます。",
				"あなたが先制攻撃したプレイヤーに対して「リベンジ」する事はできません。",
				"「レドミン」は基地からガレキを取り除く事でしか入手できません。",
				"「司令本部」のアップグレードは、新たな技術や既存の建物のアップグレードをアンロックしてくれます。",
				"あなたの基地を敵に破壊されると、有効な「シールド」が贈られます。",
				"「リペアシップ」はダメージを受けた地上の戦闘ユニットを、再び戦場へと送り出します。ただしこのユニット自体は攻撃を行いません。",
				"「SS8 サンダー」は非常に強力です。他の戦闘ユニットならば致命傷になってしまう「電子戦地雷」ですら物ともしません。",
				"「レドミン」を使ってユニットや建物を一瞬で完成させる事が可能です。",
				"指 4 本を画面上に 4 秒間置くと素早くサポートメールを送る事ができます"
			});
			// Entries are kept exactly as written, including trailing spaces where present, as in
			// one ko entry and one hi entry. Nothing in this constructor trims or normalizes them.
			hints.Add("es", new List<string>{
				"Las unidades del CENTRO ESPACIAL se pueden utilizar por tan solo ataque. No defienden tu base.",
				"Un ESCUDO activo protege tu base contra todos los ataques.",
				"Si atacas la base de otro jugador mientras tu escudo está activo, lo perderás.",
				"No perderás tu ESCUDO durante las misiones de la campaña.",
				"Todas las MINAS permanecen ocultas para el jugador que te ataca y se hacen visibles sólo cuando las unidades de combate se acercan.",
				"TORMENTA es un soldado robusto. Úsalo para distraer a las defensas enemigas.",
				"CUCARACHA C4 es increíblemente eficiente destruyendo murallas.",
				"AVISPA ocasiona doble daño a todos los edificios de recursos.",
				"Puedes poner fin a una batalla por anticipado y salir victorioso si has ganado al menos una estrella.",
				"No puedes utilizar la REVANCHA contra los jugadores a quienes tú has atacado primero.",
				"Una forma de encontrar REDMINS es despejar los escombros de tu base.",
				"La mejora del CENTRO DE COMANDO desbloquea nuevas tecnologías y mejoras para los edificios disponibles.",
				"Recibirás un ESCUDO activo gratis si un enemigo destruye tu base.",
				"La NAVE DE REPARACIÓN devuelve al campo de batalla las unidades de combate terrestres dañadas. Pero no ataca al enemigo.",
				"TRUENO SS8 es tan poderoso que no tiene miedo de las MINAS ELECTRÓNICAS, mortal para todas las demás unidades de combate.",
				"Gasta REDMINS para completar instantáneamente la construcción de unidades o edificios.",
				"Coloca 4 dedos en la pantalla durante 4 segundos para enviar instantáneamente un email al servicio de soporte."
			});
			// The it list differs in wording but not in count or position. A new tip must be
			// appended at the same position in all twelve lists to keep indices aligned.
			hints.Add("it", new List<string>{
				"Le unità dello SPAZIOPORTO non difendono la tua base e possono essere utilizzate solo negli attacchi.",
				"Uno SCUDO attivo protegge la tua base da qualsiasi attacco.",
				"Se attacchi la base di un altro giocatore mentre il tuo SCUDO è attivo, lo perdi.",
				"Le missioni della campagna non ti fanno perdere lo SCUDO.",
				"Il giocatore che attacca non è in grado di vedere le MINE finché le sue unità di combattimento non si avvicinano ad esse.",
				"TEMPESTA è un soldato piuttosto resistente. Usalo per distrarre le difese nemiche.",
				"Il RAGNO C4 è efficientissimo nella distruzione delle mura.",
				"La VESPA infligge danni doppi a tutte le strutture di produzione e stoccaggio.",
				"Puoi vincere e terminare anticipatamente una battaglia se hai ottenuto almeno una stella.",
				"Non puoi utilizzare VENDETTA contro i giocatori che hai attaccato per primo.",
				"È possibile trovare REDMIN rimuovendo i detriti nella tua base.",
				"Potenziando il CENTRO DI COMANDO sblocchi nuove tecnologie e potenziamenti per gli edifici già disponibili.",
				"Se un nemico distrugge la tua base ricevi uno SCUDO gratuit.",
				"La NAVE OFFICINA ripara e rimette in funzione le unità terrestri danneggiate, ma non attacca il nemico.",
				"Il TUONO SS8 è tanto potente da non temere la mina CONTROMISURE ELETTRONICHE che è letale per tutte le altre unità di combattimento.",
				"Spendi REDMIN per portare a termine la costruzione di unità o strutture.",
				"Per inviare immediatamente una e-mail al supporto posiziona 4 dita sullo schermo per 4 secondi."
			});
			// The code is "ptbr", with no hyphen or underscore, and the message table uses the
			// same code. A caller holding a culture name such as "pt-BR" must map it to this exact
			// string, because lookup does no partial matching.
			hints.Add("ptbr", new List<string>{
				"Unidades do ESPAÇOPORTO só podem ser usadas para atacar. Elas não defender a sua base.",
				"Um ESCUDO ativo protege sua base contra todos os ataques.",
				"Se você atacar a base de outros jogadores enquanto o seu ESCUDO estiver ativo, você o perderá.",
				"Você não perde o seu ESCUDO durante missões de campanha.",
				"Todas as MINAS ficam escondidas do jogador atacante e se tornam visíveis somente quando as unidades de combate se aproximam deles.",
				"TEMPESTADE é um soldado duro na queda. Use-o para distrair as defesas inimigas.",
				"O C4 BARATA é incrivelmente eficiente para destruir muros.",
				"O ZANGÃO causa dano duplo a todos os prédios de recursos.",
				"Você pode encerrar uma batalha cedo e vencer se tiver ganhado pelo menos uma estrela.",
				"Você não pode usar VINGANÇA contra jogadores que atacaram primeiro.",
				"Uma maneira de encontrar RUBRATITA é limpando os escombros da sua base.",
				"O aprimoramento do CENTRO DE COMANDO desbloqueia novas tecnologias e melhorias para os prédios já existentes.",
				"Você receberá um ESCUDO ativo de graça se um inimigo destruir sua base.",
				"A NAVE DE REPAROS coloca unidades de combate terrestres danificadas de volta ao campo de batalha. Mas não ataca o inimigo.",
				"O SS8 TROVÃO é tão poderoso que não tem medo da minas de GUERRA ELETRÔNICA, o que é mortal para todas as outras unidades de combate.",
				"Gaste RUBRATITA para construir unidades ou prédios instantaneamente.",
				"Coloque quatro dedos na tela por 4 segundos para enviar um e-mail de suporte instantâneo"
			});
			// "zh" is a bare language code with no script or region part. A caller with a culture
			// such as "zh-Hans" must reduce it to "zh" first, since the dictionary compares whole
			// keys only.
			hints.Add("zh", new List<string>{
				"空间站中的作战单位只能用于发动攻击，不能防御基地。",
				"启用护盾可保护基地免受任何攻击。",
				"如果在启用护盾时攻击其他玩家的基地，那么你就会失去这个护盾。",
				"执行战斗任务时不会失去护盾。",
				"对于进攻的玩家，所有地雷都是隐蔽的，只有在作战单位接近时它们才可见。",
				"风暴是一种非常顽强的士兵，利用它来分散敌人的防御。",
				"C4 ROACH 在摧毁城墙方面非常高效。",
				"WASP 可对所有物资建筑物造成双倍伤害。",
				"如果你已经获得至少一颗星，就可以提早结束战斗并获胜。",
				"不能使用“复仇”对抗被你先发动攻击的玩家。",
				"其中一种找到红宝石的方法是清除基地杂物。",
				"升级指挥中心可解锁新的技术，并能使已有建筑物升级。",
				"如果敌人把你的基地摧毁，你就会免费收到一个启用的护盾。",
				"修理舰可把受损的地面作战单位带回战场，但它不能攻击敌人。",
				"SS8 THUNDER 威力非常强大，连对其它所有作战单位致命的电子对抗地雷它都不惧怕。",
				"花费红宝石可立即建成作战单位或建筑物。",
				"把 4 根手指在屏幕上放置 4 秒钟，发送即时支持电邮"
			});
			// Each List is filled by a collection initializer, which calls List.Add once per
			// element in source order. The order written here is therefore the order stored and
			// indexed.
			hints.Add("hi", new List<string>{
				"स्पेसपोर्ट की यूनिट्स को केवल हमला के लिए उपयोग किया जा सकता है। वे आपके बेस की रक्षा नहीं कर सकते हैं।",
				"एक सक्रिय शील्ड आपके बेस को सभी हमलों से बचा रही है। ",
				"यदि शील्ड के सक्रिय रहते हुए आप किसी और खिलाड़ी के बेस पर हमला करते हैं तो आप इसे खो देते हैं।",
				"अभियान मिशन के दौरान आप अपनी शील्ड नहीं खोते हैं।",
				"हमला करने वाले खिलाड़ियों से सभी माइन्स छिपी हैं और केवल तभी दिखती हैं जब युद्धक यूनिट्स उन तक पहुंचती हैं।",
				"स्टॉर्म एक बहुत साहसी सैनिक है। दुश्मन की रक्षापंक्ति को विचलित करने के लिए इसे इस्तेमाल करें।",
				"C4 रोश, दीवारों को नष्ट करने में बेहद कार्यकुशल हैं।",
				"वास्प सभी संसाधन इमारतों को दोहरी क्षति पहुंचाता है।",
				"यदि आपने कम से कम एक स्टार कमा लिया है तो आप लड़ाई जल्दी जीत सकते हैं।",
				"आपने जिन खिलाड़ियों पर पहले हमला किया है उनके खिलाफ आप रीवेंज उपयोग नहीं कर सकते हैं।",
				"रेडमिन को खोजने का एक तरीका यह है कि आप अपने बेस से मलबा साफ करें।",
				"कमांड सेंटर, नई प्रौद्योगिकियों को अनलॉक करता है और बिल्डिंग के लिए अपग्रेड पहले से उपलब्ध हैं।",
				"यदि कोई शत्रु आपका बेस नष्ट कर दे तो आपको एक सक्रिय शील्ड मुफ्त मिलेगी।",
				"रिपेयर शिप क्षतिग्रस्त जमीनी यूनिट को युद्ध भूमि में वापस लाता है। लेकिन यह शत्रु पर हमला नहीं करता है।",
				"SS8 थंडर इतना शक्तिशाली है कि यह इलेक्ट्रॉनिक युद्ध की सुरंग से नहीं डरता है, जो दूसरी सभी युद्धक यूनिट्स से अधिक मारक है।",
				"यूनिट्स या बिल्डिंगों को तत्काल बनाने के लिए रेडमिन खर्च करें।",
				"तत्काल समर्थन ईमेल भेजने के लिए स्क्रीन पर 4 उंगलियों को 4 सेकंड के लिए रखें"
			});
			// The Persian strings are right-to-left text, held in logical character order as .NET
			// strings are. Any right-to-left layout is left to whatever displays them.
			hints.Add("fa", new List<string>{
				"نیروهای موجود در درگاه فضایی تنها برای حمله قابل استفاده است و در کار دفاعی دخالتی ندارند.",
				"سپر فعال، از پایگاه شما در برابر تمامی حملات محافظت میکند.",
				"زمانیکه سپر شما فعال است، اگر به بازیکن دیگری حمله کنید، سپرتان غیر فعال می گردد.",
				"بواسطه انجام کمپین ماموریت ها، سپر شما از بین نمیرود.",
				"تمام مین ها از دید دشمنان مخفی میمانند و تنها زمانیکه نیروهای جنگی دشمن پا روی آنها میگذارند قابل رویت میشوند!",
				"طوفان، سرباز ساکت و جان سختی است. از او برای مشغول کردن دفاع حریف استفاده کنید!",
				"عنکبوتهای C4 در نابودی دیوارهای دفاعی بسیار موثرند!",
				"دستبرد زن ها به ساختمان های منابع، دو برابر خسارت وارد می کنند!",
				"شما میتوانید زودتر دستور پایان جنگ را بدهید و پیروز میدان باشید اگر حداقل یک ستاره بگیرید!",
				"از بازیکنی که اول شما به او حمله کرده اید نمی توانید انتقام بگیرید!",
				"پاک سازی اشغالهای حوالی پایگاه یه راه خوب برای بدست آوردن الماس هست!",
				"با ارتقا مقر فرماندهی، تکنولوژی های جدید و امکان ارتقا دیگر ساختمانها باز میشود!",
				"اگر بازیکنی پایگاه شما را نابود کند، سپر شما به رایگان فعال می گردد!",
				"سفینه تعمیراتی، نیروهای جنگی آسیب دیده شما را همزمان تعمیر کرده تا در میدان جنگ باقی بمانند اما خودش نمیتواند به دشمن حمله کند.",
				"تندر SS8 بسیار قدرتمند است و از مین های الکتریکی که برای دیگر نیروهای جنگی بسیار کشنده است هراسی ندارد!",
				"میتوانید از الماس برای اتمام فوری ساخت ساختمانها و تولید نیروها استفاده کنید!",
				"برای فرستادن ایمیل به پشتیبانی 4 انگشتتان را روی صفحه بمدت 4 ثانیه نگه دارید!"
			});


			// Publishes the finished hint table before the message table is built. No other thread
			// can read HintsStrings until this constructor finishes, so this ordering exposes no
			// half-built state. If a later step throws, the type fails to initialize and Hints
			// becomes unreachable as well.
			Hints = hints;

			// Maps a language code to a table from message key to text. Each inner table mixes
			// seven literal loading-step keys with keys read from named members in scope. All keys
			// within one table must differ, because the collection initializer calls Add for each
			// pair and Add throws on a repeat.
			Dictionary<string, Dictionary<string, string>> messages = new Dictionary<string, Dictionary<string, string>>();

			// Only ru, en and fa carry the three low-disk-space entries, giving them twenty-three
			// keys. The other nine tables have twenty.
			messages.Add("ru", new Dictionary<string, string>{
				{"init","Инициализация..."},
				{"gui","Инициализация графического интерфейса..."},
				{"data","Ожидание серверных данных..."},
				{"config","Обновление конфигурации..."},
				{"assets","Загрузка дополнительных данных..."},
				{"scene","Загрузка сцены..."},
				{"done","Готово"},
				{MaintenanceTitleKey, "Техническое обслуживание"},
				{MaintenanceMessageKey, "Игра на техническом обслуживании. Пожалуйста, повторите попытку позже."},
				{TryAgainKey, "Повторить"},
				{NetworkErrorTitleKey, "Ошибка соединения"},
				{NetworkErrorMessageKey, "Подключение потеряно. Необходимо перезапустить игру."},
				{RestartKey, "Перезагрузка"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "Технические работы"},
				{PopupMaintenanceMessageKey, "Над вашим миром проводятся работы. Попробуйте зайти снова через несколько секунд!"},
				{PopupYouAreUnderAttackTitleKey, "Внимание"},
				{PopupYouAreUnderAttackMessageKey, "Вас атакуют! Пожалуйста, подождите, ваша база загрузится автоматически!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Внимание"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "Игра запущена на другом устройстве!"},
				{LowDiskSpacePopupTitle, "Недостаточно места на диске"},
				{LowDiskSpacePopupWarning, "Недостаточно места на диске. Игра может работать нестабильно."},
				{LowDiskSpacePupupButtonText, "Закрыть"}
			});	
			// PopupYouAreUnderAttackTitleKey and PopupGameIsRunningOnAnotherDeviceTitleKey both
			// map to "Warning". That is allowed, because duplicate values, unlike duplicate keys,
			// do not make Add throw.
			messages.Add("en", new Dictionary<string, string>{
				{"init","Initializing..."},
				{"gui","Initializing GUI..."},
				{"data","Waiting for server data..."},
				{"config","Updating config..."},
				{"assets","Downloading assets..."},
				{"scene","Loading scene..."},
				{"done","Done"},
				{MaintenanceTitleKey, "Maintenance"},
				{MaintenanceMessageKey, "Sorry, the game is under maintenance. Please try again later."},
				{TryAgainKey, "Try Again"},
				{NetworkErrorTitleKey, "Network Error"},
				{NetworkErrorMessageKey, "Connection lost. The game must be restarted."},
				{RestartKey, "Reload"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "You world is under maintenance"},
				{PopupMaintenanceMessageKey, "You world is under maintenance. Check again in few seconds!"},
				{PopupYouAreUnderAttackTitleKey, "Warning"},
				{PopupYouAreUnderAttackMessageKey, "You are under attack! Please wait, your base will load automatically!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Warning"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "Game is running on another device!"},
				{LowDiskSpacePopupTitle, "Not enough disk space."},
				{LowDiskSpacePopupWarning, "Not enough disk space. Errors can occur during the game."},
				{LowDiskSpacePupupButtonText, "Close"}
			});
			// This table has no low-disk-space entries, so a LowDiskSpacePopupTitle lookup for
			// "ko" finds nothing. TryGetValue returns false there, and the indexer throws
			// KeyNotFoundException. The trailing comma after the last pair is legal in a
			// collection initializer and adds no entry.
			messages.Add("ko", new Dictionary<string, string>{
				{"init","시작 중"},
				{"gui","GUI 시작 중"},
				{"data","서버 데이터 대기 중"},
				{"config","구성 업데이트 중"},
				{"assets","Downloading assets..."},
				{"scene","장면 로드 중"},
				{"done","완료"},
				{MaintenanceTitleKey, "유지보수"},
				{MaintenanceMessageKey, "죄송합니다. 게임을 유지보수하고 있습니다. 나중에 다시 시도하십시오."},
				{TryAgainKey, "다시 시도"},
				{NetworkErrorTitleKey, "네트워크 오류"},
				{NetworkErrorMessageKey, "연결이 끊어졌습니다. 게임을 다시 시작해야 합니다."},
				{RestartKey, "다시 로드"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "세계가 유지보수 중입니다."},
				{PopupMaintenanceMessageKey, "세계가 유지보수 중입니다. 잠시 후 다시 확인하세요!"},
				{PopupYouAreUnderAttackTitleKey, "경고"},
				{PopupYouAreUnderAttackMessageKey, "공격을 받고 있습니다! 기다리세요. 기지가 자동으로 로드됩니다!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "경고"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "게임이 다른 장치에서 작동 중입니다!"},
			});
			// The literal keys "init", "gui", "data", "config", "assets", "scene" and "done" are
			// plain strings beside the named keys. If any named key held one of these values, for
			// example "done", the duplicate would collide in every table and stop initialization.
			messages.Add("de", new Dictionary<string, string>{
				{"init","Initialisieren ..."},
				{"gui","Initialisieren der GBO ..."},
				{"data","Warten auf Serverdaten ..."},
				{"config","Konfig. aktualisieren ..."},
				{"assets","Downloading assets..."},
				{"scene","Szene lädt ..."},
				{"done","Erledigt"},
				{MaintenanceTitleKey, "Wartung"},
				{MaintenanceMessageKey, "Leider wird das Spiel derzeit gewartet. Versuche es später bitte erneut."},
				{TryAgainKey, "Erneut vers."},
				{NetworkErrorTitleKey, "Netzwerkfehler"},
				{NetworkErrorMessageKey, "Verbindungsfehler. Neustart des Spiels erforderlich."},
				{RestartKey, "Nachladen"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "In deiner Welt werden technische Arbeiten vorgenommen"},
				{PopupMaintenanceMessageKey, "In deiner Welt werden technische Arbeiten vorgenommen. Versuche es ein wenig später noch einmal!"},
				{PopupYouAreUnderAttackTitleKey, "Warnung"},
				{PopupYouAreUnderAttackMessageKey, "Du wirst angegriffen! Warte bitte, deine Basis ladet sich automatisch!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Warnung"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "Das Spiel läuft auf einem anderen Gerät!"}
			});
			// Named keys such as MaintenanceTitleKey are read when this constructor runs. Their
			// values, not their names, are what callers must use for lookups. Changing a value
			// here changes the key every reader of PreloaderMessages must pass.
			messages.Add("fr", new Dictionary<string, string>{
				{"init","Initialisation..."},
				{"gui","Initialisation de l'interface graphique..."},
				{"data","En attente des données du serveur..."},
				{"config","Mise à jour des paramètres..."},
				{"assets","Downloading assets..."},
				{"scene","Chargement de la scène..."},
				{"done","Terminé"},
				{MaintenanceTitleKey, "Maintenance"},
				{MaintenanceMessageKey, "Désolé, le jeu est en maintenance. Veuillez réessayer plus tard."},
				{TryAgainKey, "Réessayez"},
				{NetworkErrorTitleKey, "Erreur de réseau"},
				{NetworkErrorMessageKey, "Connexion perdue. Le jeu doit être redémarré."},
				{RestartKey, "Recharger"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "Votre monde est en maintenance"},
				{PopupMaintenanceMessageKey, "Votre monde est en maintenance. Revenez dans quelques secondes!"},
				{PopupYouAreUnderAttackTitleKey, "Attention"},
				{PopupYouAreUnderAttackMessageKey, "Vous êtes attaqué! Veuillez patienter le temps que votre base se charge automatiquement!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Attention"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "Le jeu est lancé sur un autre appareil!"}
			});
			// The message table and the hint table are independent dictionaries. A code present in
			// one but not the other would return text from one table and a miss from the other.
			// Both currently hold the same twelve codes.
			messages.Add("ja", new Dictionary<string, string>{
				{"init","初期化中…"},
				{"gui","GUI 初期化中…"},
				{"data","サーバーデータを待っています…"},
				{"config","設定の更新中…"},
				{"assets","Downloading assets..."},
				{"scene","シーンのロード中…"},
				{"done","完了"},
				{MaintenanceTitleKey, "メンテナンス"},
				{MaintenanceMessageKey, "申し訳ありません、ゲームは現在メンテナンス中です。また後ほどお試しください。"},
				{TryAgainKey, "再試行"},
				{NetworkErrorTitleKey, "ネットワーク エラー"},
				{NetworkErrorMessageKey, "接続が切断されました。ゲームを再起動してください。"},
				{RestartKey, "更新"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "あなたのワールドはメンテナンス中です"},
				{PopupMaintenanceMessageKey, "あなたのワールドはメンテナンス中です。数秒後に改めてご確認ください!"},
				{PopupYouAreUnderAttackTitleKey, "警告"},
				{PopupYouAreUnderAttackMessageKey, "攻撃を受けています! お待ちください、あなたの基地が自動的にロードされます!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "警告"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "ゲームが別デバイス上で起動中です!"}
			});
			// The maintenance pair and the popup maintenance pair are separate keys with separate
			// texts. A caller chooses between them by key; the language code alone does not decide
			// which one is shown.
			messages.Add("es", new Dictionary<string, string>{
				{"init","Inicializando..."},
				{"gui","Inicializando interfaz gráfico"},
				{"data","Esperando datos del servidor..."},
				{"config","Configuración de actualización..."},
				{"assets","Downloading assets..."},
				{"scene","Cargando escena..."},
				{"done","Listo"},
				{MaintenanceTitleKey, "Mantenimiento"},
				{MaintenanceMessageKey, "Lo sentimos, el juego se encuentra en mantenimiento. Vuelve a intentarlo más tarde."},
				{TryAgainKey, "Inténtalo de nuevo"},
				{NetworkErrorTitleKey, "Error de red"},
				{NetworkErrorMessageKey, "Conexión perdida. El juego debe ser reiniciado."},
				{RestartKey, "Recargar"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "Trabajos de mantenimiento"},
				{PopupMaintenanceMessageKey, "Tu mundo se encuentra en mantenimiento. ¡Vuelve a comprobar dentro de algunos segundos!"},
				{PopupYouAreUnderAttackTitleKey, "Advertencia"},
				{PopupYouAreUnderAttackMessageKey, "¡Estás siendo atacado! ¡Por favor espera, tu base se cargará automáticamente!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Advertencia"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "¡El juego se está ejecutando en otro dispositivo!"}
			});
			// Iterating over the keys of the en table and looking each one up here would miss
			// three keys, the low-disk-space ones. Code that walks one language's keys to read
			// another must allow for that gap.
			messages.Add("it", new Dictionary<string, string>{
				{"init","Inizializzazione..."},
				{"gui","Inizializzazione interfaccia..."},
				{"data","In attesa dei dati dal server..."},
				{"config","Aggiornamento configurazione..."},
				{"assets","Downloading assets..."},
				{"scene","Caricamento della scena..."},
				{"done","Finito"},
				{MaintenanceTitleKey, "Manutenzione"},
				{MaintenanceMessageKey, "Siamo spiacenti, il gioco è in manutenzione. Riprova più tardi."},
				{TryAgainKey, "Riprova"},
				{NetworkErrorTitleKey, "Errore di rete"},
				{NetworkErrorMessageKey, "Nessun collegamento. Riavvia il gioco."},
				{RestartKey, "Ricarica"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "Il tuo mondo è in manutenzione"},
				{PopupMaintenanceMessageKey, "Il tuo mondo è in manutenzione. Riprova tra qualche secondo!"},
				{PopupYouAreUnderAttackTitleKey, "Avvertimento"},
				{PopupYouAreUnderAttackMessageKey, "Sei sotto attacco! Attendi, la tua base verrà caricata automaticamente!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Avvertimento"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "Il gioco è attivo su un altro dispositivo!"}
			});
			// The "ptbr" code here matches the one in Hints. One normalized code therefore serves
			// both lookups.
			messages.Add("ptbr", new Dictionary<string, string>{
				{"init","Inicializando..."},
				{"gui","Inicializando GUI..."},
				{"data","Aguardando dados do servidor..."},
				{"config","Atualizando configurações..."},
				{"assets","Downloading assets..."},
				{"scene","Carregando cena..."},
				{"done","Pronto"},
				{MaintenanceTitleKey, "Manutenção"},
				{MaintenanceMessageKey, "Lamentamos, mas o jogo está em manutenção. Tente mais tarde."},
				{TryAgainKey, "Tente outra vez"},
				{NetworkErrorTitleKey, "Erro de rede"},
				{NetworkErrorMessageKey, "Conexão perdida. O jogo precisa ser reiniciado."},
				{RestartKey, "Recarregar"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "Seu mundo está em manutenção"},
				{PopupMaintenanceMessageKey, "Seu mundo está em manutenção. Verifique novamente em alguns segundos!"},
				{PopupYouAreUnderAttackTitleKey, "Aviso"},
				{PopupYouAreUnderAttackMessageKey, "Você está sob ataque! Aguarde, sua base será carregada automaticamente!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "Aviso"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "O jogo está sendo executado em outro dispositivo!"}
			});
			// A Dictionary makes no promise about enumeration order. Code that needs the loading
			// steps in sequence must name the keys, such as "init" then "gui", rather than
			// enumerate this table.
			messages.Add("zh", new Dictionary<string, string>{
				{"init","正在初始化..."},
				{"gui","正在初始化图形用户界面..."},
				{"data","正在等候服务器数据..."},
				{"config","正在更新配置..."},
				{"assets","Downloading assets..."},
				{"scene","正在加载场景..."},
				{"done","完成"},
				{MaintenanceTitleKey, "维护"},
				{MaintenanceMessageKey, "对不起，游戏正在维护中，请稍后再试。"},
				{TryAgainKey, "请再试一次"},
				{NetworkErrorTitleKey, "网络错误"},
				{NetworkErrorMessageKey, "连接丢失，必须重新启动游戏。"},
				{RestartKey, "重新加载"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "你的世界正在维护中"},
				{PopupMaintenanceMessageKey, "你的世界正在维护中，请稍后再来查看！"},
				{PopupYouAreUnderAttackTitleKey, "警告"},
				{PopupYouAreUnderAttackMessageKey, "你被攻击了！请稍候，你的基地将自动加载！"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "警告"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "游戏正在其它设备上运行！"}
			});
			// Every table holds an "assets" entry; some carry a translated text and others the
			// English wording. A lookup of "assets" therefore succeeds in all twelve languages.
			messages.Add("hi", new Dictionary<string, string>{
				{"init","आरंभ कर रहा है..."},
				{"gui","GUI आरंभ कर रहा है..."},
				{"data","सर्वर डेटा के लिए प्रतीक्षा कर रहा है..."},
				{"config","कॉन्फिग अपडेट कर रहा है..."},
				{"assets","अतिरिक्त डेटा लोड कर रहा है..."},
				{"scene","सीन लोड कर रहा है..."},
				{"done","हो गया"},
				{MaintenanceTitleKey, "रखरखाव"},
				{MaintenanceMessageKey, "माफ करें, गेम का रखरखाव चल रहा है। कृपया बाद में फिर से प्रयास करें।"},
				{TryAgainKey, "पुनः प्रयास करें"},
				{NetworkErrorTitleKey, "नेटवर्क त्रुटि"},
				{NetworkErrorMessageKey, "कनेक्शन टूट गया। गेम फिर से शुरु किया जाना चाहिए।"},
				{RestartKey, "रीलोड करें"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "आपकी दुनिया में रखरखाव चल रहा है"},
				{PopupMaintenanceMessageKey, "आपकी दुनिया में रखरखाव चल रहा है। कुछ सेकंड बाद फिर देखें!"},
				{PopupYouAreUnderAttackTitleKey, "चेतावनी"},
				{PopupYouAreUnderAttackMessageKey, "आप पर हमला हो रहा है! कृपया प्रतीक्षा करें, आपका बेस अपने आप लोड हो जाएगा!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "चेतावनी"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "गेम एक अन्य डिवाइस पर चल रहा है!"}
			});
			// Along with ru and en, fa carries the low-disk-space keys.
			// LowDiskSpacePupupButtonText is used exactly as spelled, and lookups must go through
			// that same member to reach the "Close"-style label.
			messages.Add("fa", new Dictionary<string, string>{
				{"init","بارگذاری"},
				{"gui","بارگذاری گرافیک"},
				{"data","در حال دریافت اطلاعات"},
				{"config","بروزرسانی تنظیمات..."},
				{"assets","بارگذاری اطلاعات اضافی..."},
				{"scene","بارگذاری پایگاه"},
				{"done","انجام شد!"},
				{MaintenanceTitleKey, "تعمیر و نگهداری"},
				{MaintenanceMessageKey, "متاسفانه بازی در حال تعمیر و بروزرسانیست. لطفا بعدا تلاش کنید."},
				{TryAgainKey, "دوباره تلاش کنید"},
				{NetworkErrorTitleKey, "خطای شبکه"},
				{NetworkErrorMessageKey, "ارتباط قطع شد. بازی باید دوباره اجرا شود!"},
				{RestartKey, "بارگذاری مجدد"},
				{HelpText, string.Empty},
				{PopupMaintenanceTitleKey, "دنیای بازی شما در حال تعمیر و نگهداریست"},
				{PopupMaintenanceMessageKey, "دنیای بازی شما در حال تعمیر و نگهداریست. چند لحظه دیگر امتحان کنید!"},
				{PopupYouAreUnderAttackTitleKey, "اخطار"},
				{PopupYouAreUnderAttackMessageKey, "پایگاه شما مورد حمله قرار گرفته! لطفا منتظر بمانید، پایگاه شما بصورت خودکار بارگزاری میشود!"},
				{PopupGameIsRunningOnAnotherDeviceTitleKey, "اخطار"},
				{PopupGameIsRunningOnAnotherDeviceMessageKey, "بازی در دستگاه دیگری در حال اجراست!"},
				{LowDiskSpacePopupTitle, "دستگاهتان فضای خالی کافی ندارد!"},
				{LowDiskSpacePopupWarning, "دستگاهتان فضای خالی کافی ندارد! احتمال بروز خطا در حین انجام بازی هست."},
				{LowDiskSpacePupupButtonText, "بستن"}
			});

			// Publishes the message table last. Readers index PreloaderMessages by language code,
			// then by key. For a code outside the twelve added, or a key absent from that
			// language's table, the indexer throws KeyNotFoundException, while TryGetValue reports
			// the miss instead.
			PreloaderMessages = messages;
		}
	}
}
