// Stand-in for the game's server: plain and in memory, HTTP and Socket.IO on one port, with only
// the endpoints and events the game scripts use. Not the real server.
// Settings: PORT (3000), BIDDING_SECONDS (20), PHASE_SECONDS (3), WINNING_NUMBER (unset: random 0-9),
// STATE_FILE (unset: accounts live only as long as the process; set: kept there across restarts).
const fs = require("fs");
const http = require("http");
const crypto = require("crypto");
const { Server } = require("socket.io");

const PORT = Number(process.env.PORT || 3000);
const BIDDING_SECONDS = Number(process.env.BIDDING_SECONDS || 20);
const PHASE_SECONDS = Number(process.env.PHASE_SECONDS || 3);
const MULTIPLIER = 9;
const START_COINS = 1000;

const STATE_FILE = process.env.STATE_FILE;
const users = new Map(); // email -> user
const tokens = new Map(); // token -> user
if (STATE_FILE && fs.existsSync(STATE_FILE)) {
  const state = JSON.parse(fs.readFileSync(STATE_FILE, "utf8"));
  state.users.forEach((u) => users.set(u.email, u));
  Object.entries(state.tokens).forEach(([token, email]) => tokens.set(token, users.get(email)));
}

function send(res, code, body) {
  if (STATE_FILE) {
    const saved = { users: [...users.values()], tokens: Object.fromEntries([...tokens].map(([t, u]) => [t, u.email])) };
    fs.writeFileSync(STATE_FILE, JSON.stringify(saved));
  }
  res.writeHead(code, { "Content-Type": "application/json" });
  res.end(JSON.stringify(body));
}

function newToken(user) {
  const token = crypto.randomBytes(16).toString("hex");
  tokens.set(token, user);
  return token;
}

function userFor(req) {
  const auth = req.headers.authorization || "";
  const user = tokens.get(auth.replace(/^Bearer /, ""));
  return user && !user.deleted ? user : null;
}

// One variant of the game: its own rounds, bids, last ten winners and pending winnings.
function makeVariant(prefix) {
  return { prefix, roundNumber: 0, phase: "hold", timeLeft: 0, bids: new Map(), lastBids: new Map(), lastTenWinners: [], pending: new Map() };
}
const variants = { "": makeVariant(""), "lt1/": makeVariant("lt1-") };

function balance(v, user) {
  const pendingWinningCoins = v.pending.get(user.id) || 0;
  return { coins: user.coins, pendingWinningCoins, totalBalance: user.coins + pendingWinningCoins };
}

const server = http.createServer((req, res) => {
  let raw = "";
  req.on("data", (chunk) => (raw += chunk));
  req.on("end", () => {
    let body = {};
    try { body = raw ? JSON.parse(raw) : {}; } catch { body = {}; }
    const m = req.url.match(/^\/(lt1\/)?api\/(.*)$/);
    if (!m) return send(res, 404, { message: "Not found" });
    route(m[1] || "", req.method + " " + m[2], body, req, res);
  });
});

function route(variantKey, path, body, req, res) {
  const v = variants[variantKey];
  if (path === "POST users/register" && !variantKey) {
    const { mobile, email, password } = body;
    if (!mobile || !email || !password) return send(res, 400, { statusCode: 400, status: 0, message: "mobile, email and password are required" });
    const taken = users.get(email);
    if (taken && !taken.deleted) return send(res, 400, { statusCode: 400, status: 0, message: "Email already exists" });
    const user = { id: crypto.randomUUID(), accnumber: String(100000 + users.size), email, mobile, password, deviceId: body.deviceId, coins: START_COINS, deleted: false };
    users.set(email, user);
    return send(res, 201, { statusCode: 201, status: 1, message: "User registered successfully", data: { accessToken: newToken(user) } });
  }
  if (path === "POST users/login" && !variantKey) {
    const user = users.get(body.email);
    if (!user || user.deleted) return send(res, 404, { statusCode: 404, status: 0, message: "User not found" });
    if (user.password !== body.password) return send(res, 200, { statusCode: 200, status: 0, message: "Invalid password" });
    return send(res, 200, { statusCode: 200, status: 1, message: "Login successful", data: { accessToken: newToken(user) } });
  }
  const user = userFor(req);
  if (!user) return send(res, 401, { statusCode: 401, status: 0, message: "Unauthorized" });
  if (path === "GET users/profile" && !variantKey) {
    const { id: _id, accnumber, email, mobile, coins } = user;
    return send(res, 200, { statusCode: 200, status: 1, message: "Profile fetched", data: { user: { _id, accnumber, email, mobile, coins } } });
  }
  if (path === "DELETE users/me" && !variantKey) {
    user.deleted = true;
    return send(res, 200, { statusCode: 200, status: 1, message: "Account deleted" });
  }
  if (path === "GET users/winning-balance") {
    return send(res, 200, { success: true, message: "Winning balance fetched", data: balance(v, user) });
  }
  if (path === "POST users/claim-winnings") {
    const claimed = v.pending.get(user.id) || 0;
    user.coins += claimed;
    v.pending.set(user.id, 0);
    return send(res, 200, { success: true, message: "Claimed " + claimed + " coins", data: balance(v, user) });
  }
  if (path === "POST bid") {
    const bids = Array.isArray(body.bids) ? body.bids : [];
    if (v.phase !== "bidding" && v.phase !== "autosubmit") return send(res, 400, { success: false, message: "Betting is closed" });
    if (!bids.length || bids.some((b) => !(b.bidNumber >= 0 && b.bidNumber <= 9) || !(b.amount > 0)))
      return send(res, 400, { success: false, message: "Invalid bids" });
    const total = bids.reduce((sum, b) => sum + b.amount, 0);
    if (total > user.coins) return send(res, 400, { success: false, message: "Insufficient coins" });
    user.coins -= total;
    const mine = v.bids.get(user.id) || [];
    bids.forEach((b) => mine.push({ bidNumber: b.bidNumber, amount: b.amount }));
    v.bids.set(user.id, mine);
    return send(res, 200, { success: true, message: "Bid placed successfully", data: { coins: user.coins } });
  }
  send(res, 404, { message: "Not found" });
}

const io = new Server(server, { cors: { origin: "*" } });

io.use((socket, next) => {
  const user = tokens.get((socket.handshake.auth || {}).token);
  if (!user || user.deleted) return next(new Error("Unauthorized"));
  socket.data.user = user;
  next();
});

io.on("connection", (socket) => {
  const user = socket.data.user;
  for (const v of Object.values(variants)) {
    socket.emit(v.prefix + "welcome", { message: "Welcome " + user.email, roundNumber: v.roundNumber, phase: v.phase });
    socket.on(v.prefix + "lastTenWinners", () => {
      socket.emit(v.prefix + "lastTenWinners", {
        success: true,
        data: { lastTenWinners: v.lastTenWinners, fetchedAt: new Date().toISOString(), currentPhase: v.phase, count: v.lastTenWinners.length },
        timestamp: new Date().toISOString(),
      });
    });
    socket.on(v.prefix + "getUserLastBid", () => {
      const bids = v.lastBids.get(user.id) || [];
      socket.emit(v.prefix + "userLastBidResponse", { success: true, message: bids.length ? "Last bid found" : "No last bid", data: { bids, hasLastBid: bids.length > 0 } });
    });
  }
});

const PHASES = ["bidding", "autosubmit", "calculating", "playSpin", "hold"];

function startPhase(v, phase) {
  v.phase = phase;
  v.timeLeft = phase === "bidding" ? BIDDING_SECONDS : PHASE_SECONDS;
  const e = v.prefix;
  if (phase === "bidding") {
    v.roundNumber++;
    const lastRoundBidders = new Set(v.lastBids.keys());
    for (const socket of io.sockets.sockets.values()) {
      socket.emit(e + "newRound", {
        roundNumber: v.roundNumber, phase, duration: v.timeLeft, lastTenWinners: v.lastTenWinners,
        isCheckLastBid: lastRoundBidders.has(socket.data.user.id),
      });
    }
    return;
  }
  io.emit(e + "phaseChange", { roundNumber: v.roundNumber, phase, duration: v.timeLeft });
  if (phase === "playSpin") {
    v.winningNumber = process.env.WINNING_NUMBER !== undefined ? Number(process.env.WINNING_NUMBER) : crypto.randomInt(10);
    io.emit(e + "playSpin", { roundNumber: v.roundNumber, winningNumber: v.winningNumber, phase, timeLeft: v.timeLeft, timestamp: new Date().toISOString() });
  }
  if (phase === "hold") endRound(v);
}

// Settles the round: last ten winners, pending winnings for each winning bid, each user's last bid.
function endRound(v) {
  const n = v.winningNumber;
  v.lastTenWinners = [n, ...v.lastTenWinners].slice(0, 10);
  io.emit(v.prefix + "roundResult", { roundNumber: v.roundNumber, winningNumber: n, winningColor: n % 2 ? "red" : "black", multiplier: MULTIPLIER });
  v.lastBids = v.bids;
  v.bids = new Map();
  for (const [userId, bids] of v.lastBids) {
    const won = bids.filter((b) => b.bidNumber === n);
    if (!won.length) continue;
    const rewardAmount = won.reduce((sum, b) => sum + b.amount, 0) * MULTIPLIER;
    v.pending.set(userId, (v.pending.get(userId) || 0) + rewardAmount);
    const user = [...users.values()].find((u) => u.id === userId);
    for (const socket of io.sockets.sockets.values()) {
      if (socket.data.user.id !== userId) continue;
      socket.emit(v.prefix + "balanceUpdate", {
        success: true, message: "You won " + rewardAmount + " coins",
        data: { type: "round_won", rewardAmount, roundWinningNumber: n, isManualWinner: false, winningAmount: rewardAmount, winningEntries: won.length, ...balance(v, user) },
        timestamp: new Date().toISOString(),
      });
    }
  }
}

function tick(v) {
  v.timeLeft--;
  if (v.timeLeft <= 0) return startPhase(v, PHASES[(PHASES.indexOf(v.phase) + 1) % PHASES.length]);
  io.emit(v.prefix + "timerUpdate", { roundNumber: v.roundNumber, phase: v.phase, timeLeft: v.timeLeft, status: "running" });
}

server.listen(PORT, () => {
  console.log("Game server stand-in on port " + PORT);
  for (const v of Object.values(variants)) {
    startPhase(v, "bidding");
    setInterval(() => tick(v), 1000);
  }
});
