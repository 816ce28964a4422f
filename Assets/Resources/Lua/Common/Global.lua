-- Placeholder for the game's Common/Global.lua (the game's scripts are not part of this code).
globalLoaded = true
