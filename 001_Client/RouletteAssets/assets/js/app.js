// Roulette table: the wheel, the betting board and the chip deck. The bridge that WebView2Window puts before
// this script feeds it the server's state (bank, bets, history) and calls spinWheel; a click on a board cell
// places the selected chip there (right click removes it) through window.mirRoulette, which posts
// "placeBet|type|numbers|amount" or "removeBet|..." to the client; the deck posts "clearBets|" and "repeatBets|".
var numRed = [1, 3, 5, 7, 9, 12, 14, 16, 18, 19, 21, 23, 25, 27, 30, 32, 34, 36];
var wheelOrder = [0, 32, 15, 19, 4, 21, 2, 25, 17, 34, 6, 27, 13, 36, 11, 30, 8, 23, 10, 5, 24, 16, 33, 1, 20, 14, 31, 9, 22, 18, 29, 7, 28, 12, 35, 3, 26];
var bet = [];
var numbersBet = [];
var bankValue = 0;
var currentBet = 0;
var currentPlayerName = '';
var bettingWindowOpen = true;
var chipValues = getChipValues(1, false);
var wager = chipValues[0];
var wheelTurns = 0;

function getChipValues(gameType, isTourneyChips) {
    return isTourneyChips ? [1, 5, 10, 100] : [1000, 5000, 10000, 100000];
}

function applyChipValues(values) {
    if (values.indexOf(wager) < 0) wager = values[0];
    chipValues = values;
    document.querySelectorAll('.cdChip[data-chip]').forEach(function (chip, i) {
        chip.querySelector('.chipSpan').innerText = formatChipValue(values[i]);
        chip.classList.toggle('selected', values[i] === wager);
    });
}

function chipClassFromAmount(amount) {
    if (amount >= chipValues[3]) return 'chip-100';
    if (amount >= chipValues[2]) return 'chip-10';
    if (amount >= chipValues[1]) return 'chip-5';
    return 'chip-1';
}

function formatChipValue(amount) {
    if (amount >= 1000000) return (amount / 1000000) + 'm';
    if (amount >= 1000) return (amount / 1000) + 'k';
    return String(amount);
}

function removeChips() {
    document.querySelectorAll('#betting_board .chip').forEach(function (chip) { chip.remove(); });
}

function colourClass(number) {
    return number === 0 ? 'Green' : (numRed.indexOf(number) >= 0 ? 'Red' : 'Black');
}

// Turns the wheel so the winning pocket stops under the pointer, then shows the number in the middle.
function spinWheel(number, seconds) {
    var pocket = wheelOrder.indexOf(number);
    if (pocket < 0) return;
    var result = document.getElementById('wheelResult');
    result.innerText = '';
    result.className = '';
    wheelTurns += 5;
    var wheel = document.getElementById('wheel');
    wheel.style.transition = 'transform ' + seconds + 's ease-out';
    wheel.style.transform = 'rotate(' + (wheelTurns * 360 - pocket * 360 / 37) + 'deg)';
    setTimeout(function () {
        result.innerText = number;
        result.className = 'p' + colourClass(number);
    }, seconds * 1000);
}

function sendBet(action, type, numbers) {
    window.mirRoulette.sendMessage(action, type + '|' + numbers + '|' + wager);
}

function addCell(board, label, type, numbers, className, row, column) {
    var cell = document.createElement('div');
    cell.className = 'cell ' + className;
    cell.setAttribute('data-bet-type', type);
    cell.setAttribute('data-numbers', numbers);
    cell.style.gridRow = row;
    cell.style.gridColumn = column;
    cell.innerText = label;
    cell.addEventListener('click', function () { sendBet('placeBet', type, numbers); });
    cell.addEventListener('contextmenu', function (e) {
        e.preventDefault();
        sendBet('removeBet', type, numbers);
    });
    board.appendChild(cell);
}

function numbersWhere(test) {
    var numbers = [];
    for (var n = 1; n <= 36; n++) if (test(n)) numbers.push(n);
    return numbers.join(',');
}

function buildBoard() {
    var board = document.createElement('div');
    board.id = 'betting_board';
    addCell(board, '0', 'zero', '0', 'pGreen', '1 / span 3', '1');
    for (var column = 0; column < 12; column++) {
        for (var row = 0; row < 3; row++) {
            var n = 3 * (column + 1) - row;
            addCell(board, String(n), String(n), String(n), 'p' + colourClass(n), String(row + 1), String(column + 2));
        }
    }
    for (var c = 1; c <= 3; c++) {
        addCell(board, '2 to 1', 'Column' + c, numbersWhere(function (n) { return n % 3 === c % 3; }), 'pGreen', String(4 - c), '14');
        addCell(board, ['1st', '2nd', '3rd'][c - 1] + ' 12', 'Dozen' + c, numbersWhere(function (n) { return Math.ceil(n / 12) === c; }), 'pGreen', '4', (4 * c - 2) + ' / span 4');
    }
    var outside = [
        ['1-18', 'low', '1-18', 'pGreen'],
        ['EVEN', 'even', numbersWhere(function (n) { return n % 2 === 0; }), 'pGreen'],
        ['RED', 'red', numRed.join(','), 'pRed'],
        ['BLACK', 'black', numbersWhere(function (n) { return numRed.indexOf(n) < 0; }), 'pBlack'],
        ['ODD', 'odd', numbersWhere(function (n) { return n % 2 === 1; }), 'pGreen'],
        ['19-36', 'high', '19-36', 'pGreen']
    ];
    outside.forEach(function (o, i) {
        addCell(board, o[0], o[1], o[2], o[3], '5', (2 * i + 2) + ' / span 2');
    });
    return board;
}

function buildWheel() {
    var area = document.createElement('div');
    area.className = 'wheelArea';
    area.innerHTML = '<div class="pointer"></div><div id="wheel"></div><div id="wheelResult"></div>';
    var wheel = area.querySelector('#wheel');
    wheelOrder.forEach(function (n, i) {
        var pocket = document.createElement('div');
        pocket.className = 'pocket';
        pocket.style.transform = 'rotate(' + (i * 360 / 37) + 'deg)';
        pocket.innerHTML = '<span class="p' + colourClass(n) + '">' + n + '</span>';
        wheel.appendChild(pocket);
    });
    return area;
}

function buildDeck() {
    var deck = document.createElement('div');
    deck.className = 'chipDeck';
    ['chip-1', 'chip-5', 'chip-10', 'chip-100'].forEach(function (chipClass, i) {
        var chip = document.createElement('div');
        chip.className = 'cdChip ' + chipClass;
        chip.setAttribute('data-chip', i);
        chip.innerHTML = '<span class="chipSpan"></span>';
        chip.addEventListener('click', function () {
            wager = chipValues[i];
            applyChipValues(chipValues);
        });
        deck.appendChild(chip);
    });
    var clear = document.createElement('div');
    clear.className = 'cdChip clearBet';
    clear.innerText = 'CLEAR';
    clear.addEventListener('click', function () { window.mirRoulette.sendMessage('clearBets', ''); });
    var repeat = document.createElement('div');
    repeat.className = 'cdChip repeatBet';
    repeat.innerText = 'REPEAT';
    repeat.addEventListener('click', function () { window.mirRoulette.sendMessage('repeatBets', ''); });
    deck.appendChild(clear);
    deck.appendChild(repeat);
    return deck;
}

(function () {
    var container = document.createElement('div');
    container.id = 'container';
    container.appendChild(buildWheel());
    container.appendChild(buildBoard());
    container.appendChild(buildDeck());
    var bank = document.createElement('div');
    bank.className = 'bankContainer';
    bank.innerHTML = 'Bank: <span id="bankSpan">0</span>Bet: <span id="betSpan">0</span>';
    container.appendChild(bank);
    var history = document.createElement('div');
    history.id = 'pastNumbers';
    history.innerHTML = 'Last spins: <span id="pnContent"></span>';
    container.appendChild(history);
    document.body.append(container);
    applyChipValues(chipValues);
})();
