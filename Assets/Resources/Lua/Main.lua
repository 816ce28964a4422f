-- Placeholder for the game's Main.lua (the game's scripts are not part of this code).
function Main(debugFlg)
	mainDebugFlg = debugFlg
	print("Main(" .. tostring(debugFlg) .. ")")
end
